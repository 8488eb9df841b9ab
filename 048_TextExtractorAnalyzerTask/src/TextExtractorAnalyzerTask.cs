/*
 * Reads the text-extraction policy and, for each configured entry, finds matching files in a
 * resolved directory. Each file is either copied whole into the collector data folder, or reduced
 * to the lines that match the filter regexes, run through the privacy blacklist filter, and
 * written as a timestamped .V8 file. Execute loads V8Header from the IDC database before any entry
 * is processed, because writeOutputFile puts that header at the top of every .V8 file. Each entry
 * runs in its own try block, so a failure is logged and the next entry still runs. Source files
 * can be deleted once they are copied or written.
 */
using AnalyzerTask;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Intel.SUR.Common;

namespace TextExtractorAnalyzerTask
{
    public class TextExtractorAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "TextExtractorAnalyzerTask";
        public const string TEXT_EXTRACTOR_PREFIX = "V8TEXTEXTRACT";
	internal static readonly string WRITE_V8_EXT = ".V8";
	internal static readonly string DATETIME_FORMAT_ATL = "yyyy-MM-dd HH:mm:ss";
	/// <summary>
	/// Files larger than this are skipped with a warning. The check is strictly greater-than, so a
	/// file of exactly 2,000,000 bytes is still processed and one of 2,000,001 bytes is not.
	/// </summary>
	private long MAX_TARGET_FILE_SIZE_BYTES = 2000000;
	/// <summary>
	/// Stays empty until Execute fills it from the database. Every output file written by
	/// writeOutputFile starts with this line.
	/// </summary>
	private string V8Header = "";

        public TextExtractorAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(TextExtractorAnalyzerTask.ID, dependencies, paramString)
        {

        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
	    /* Retrieve V8 header for writing output file later */
	    Intel.SUR.Common.DBQueryEngine queryEngine = new Intel.SUR.Common.DBQueryEngine();
	    string idcDatabaseFilename = Path.Combine(options.CollectorDataLocation, options.IdcDatabaseFilename);
	    queryEngine.InitDBConnection(idcDatabaseFilename, options.Logger);		
            // Writes into the V8Header field through the out parameter. The connection is closed
            // straight afterwards, so the database is touched only once per run, before any files
            // are processed.
            queryEngine.GetV8RowHeader(options.SystemGuid, out V8Header, (char)1);
		
	    queryEngine.CloseDBConnection();			

            Logger.Log(SvcLogger.LogLevel.Info,"Text Extract ATL begin");
	    
                // With no policy or no TextExtractConfig, nothing is extracted and only an info
                // line is logged.
                if ((PolicyManager.Instance.Policy != null) && (PolicyManager.Instance.Policy.TextExtractConfig!=null)) {
                    textFileExtractorConfig extractorCfg=PolicyManager.Instance.Policy.TextExtractConfig;
               
                    foreach (singleFileExtractorConfig myCfg in extractorCfg.fileExtractList) {
                        // An exception anywhere in this entry is caught at the bottom of the loop.
                        // This includes an invalid regex, or a null fileIdentifier reaching
                        // ToLower. The exception is logged and the loop moves on to the next
                        // entry.
                        try {
                            // get config params
                            string extractDescription = myCfg.description;
                            string searchPathCfg = myCfg.searchPath;
                            string searchPathRegEx = myCfg.searchPathRe;
                            string searchFile=myCfg.fileName;
                            string fileNameRE = myCfg.fileNameRe;
                            string fileEncoding=myCfg.encoding;
                            string multiReMode = myCfg.onMultiFinds;
                            string outputType = myCfg.outputType;
                            string[] outputFiltering=myCfg.outputFiltering;
                            string[][] fileBlacklist = myCfg.outputBlacklist;
			    string destOutputFile = myCfg.fileIdentifier;
			    bool deleteAfterCopy=false;
			    bool env_wildcard = false;
			
			    // TryParse leaves deleteAfterCopy false when the setting is missing or is not
			    // "true"/"false".
			    bool.TryParse(myCfg.deleteAfterCopy, out deleteAfterCopy);

			    // The identifier "input", in any letter case, names each output after the source
			    // file it came from instead of after a fixed identifier.
			    if (destOutputFile.ToLower() == "input") {
				env_wildcard = true;			    
			    }
			    
                            //some checks on config
                            if ((outputType=="partial") && ((outputFiltering == null) || (outputFiltering.Length == 0))) {
                                // A partial extraction with no filters could never keep a line, so
                                // the entry is rejected before any disk access.
                                LogAtlMessage(SvcLogger.LogLevel.Warning,
                                              SvcLogger.AtlErrorCodes.USER_ERROR, 
                                              " extExtract Config specifies partial extraction"+
                                              " but  no output filter strings have been specified"+
                                              " for TextExtractor with description: \"" + myCfg.description + "\"",
                                              ""
                                              );
                                continue;
                            }

			    // Only the ${ProgramFiles} and ${SystemDrive} tokens are substituted.
			    string searchPath = ResolveEnvVarsInPath(searchPathCfg);

			    // searchFile works as a GetFiles wildcard pattern here. A missing directory yields
			    // an empty array, so the entry quietly does nothing.
			    string[] dirFiles = System.IO.Directory.Exists(searchPath) ? Directory.GetFiles(searchPath, searchFile) : new string[0];   // Reading the disk for a list of target files of a type                        

			foreach (string target in dirFiles) {
			    // searchFile is replaced by the bare name of the match. GetFiles has already run,
			    // so the pattern is not needed again, and the full path is rebuilt from searchPath
			    // below.
			    searchFile = System.IO.Path.GetFileName(target);

			    if (env_wildcard) {
				// When the wildcard mode is on, the destination name changes for every matched
				// file.
				destOutputFile = searchFile;
			    }

                            Logger.Log(SvcLogger.LogLevel.Info,"Trying to open " + fileEncoding + " file: " + searchFile + " in location " + searchPathCfg);
			    System.IO.FileInfo targetFile = new System.IO.FileInfo(System.IO.Path.Combine(searchPath, searchFile));

			    if (targetFile.Length > MAX_TARGET_FILE_SIZE_BYTES){
				LogAtlMessage(SvcLogger.LogLevel.Warning,
					      SvcLogger.AtlErrorCodes.GENERAL_ERROR,
					      " target file for extract " + System.IO.Path.Combine(searchPath, searchFile) + " exeeds the max allowed file size of " + MAX_TARGET_FILE_SIZE_BYTES.ToString(),
					      ""
					      );							   							   
				continue;

			    }
                            Encoding encoding;
                           
                            // Only the exact text "ASCII" selects ASCII. Anything else, including
                            // null or "ascii", falls back to UTF-8.
                            if (fileEncoding == "ASCII") {
                                encoding = Encoding.ASCII;
                            } else {
                                //default is utf-8, if not specified.
                                encoding = Encoding.UTF8;
                            }
                            
                            List<string> filteredLines = new List<string>();
			    // Every outputType other than "whole_file" takes the streaming path. ReadLines
			    // reads lazily, so the file is never held in memory all at once.
			    if (outputType != "whole_file") {
				// Streaming extract
				IEnumerable<string> rawFileLines = System.IO.File.ReadLines(System.IO.Path.Combine(searchPath, searchFile), encoding);

				foreach (string rawLine in rawFileLines){
				    foreach (string exFilter in outputFiltering){
				        // A line is added once for each filter it matches. A line that matches two
				        // filters therefore appears twice in the output.
				        Regex selectorRE = new Regex(exFilter);
				        if (selectorRE.IsMatch(rawLine)){
						filteredLines.Add(rawLine);
					}
				    }
				}
				
			    } else {
				// Copy a file directly over
				try {
				    // The copy overwrites any file of the same name and adds no V8 header.
				    // filteredLines stays empty on this path, so the write block below is skipped.
				    System.IO.File.Copy(System.IO.Path.Combine(searchPath, searchFile),
					Path.Combine(options.CollectorDataLocation, destOutputFile), true);

				    if (deleteAfterCopy) {
					deleteFile(System.IO.Path.Combine(searchPath, searchFile));					
				    }



				} catch (Exception) {

				    LogAtlMessage(SvcLogger.LogLevel.Error,
					SvcLogger.AtlErrorCodes.GENERAL_ERROR,
					"Could not copy " + System.IO.Path.Combine(options.CollectorDataLocation, destOutputFile + " to " + options.CollectorDataLocation),
					"");
				}
			    }

                            // Only the streaming path ever fills filteredLines.
                            if (filteredLines.Count > 0) { // are there any filtered lines to save?
                                List<string> blacklistCompatibleLines = new List<string>();
                                if (myCfg.outputBlacklist != null) {
                                    blacklistCompatibleLines = runBlacklistFilter(filteredLines, myCfg);
                                } else {
                                    blacklistCompatibleLines = filteredLines;
                                }
                                string stringToSave = String.Join(System.Environment.NewLine, blacklistCompatibleLines.ToArray());
				// The source is deleted only after the .V8 file has been written without error.
				if (writeOutputFile(destOutputFile,stringToSave,options) && deleteAfterCopy) {
				    deleteFile(System.IO.Path.Combine(searchPath, searchFile));					
				}


                            } else if (outputType != "whole_file") {
                                // No matching lines is reported as a user error. The source is
                                // still deleted if deleteAfterCopy is set, even though nothing was
                                // written.
                                LogAtlMessage(SvcLogger.LogLevel.Info,
					SvcLogger.AtlErrorCodes.USER_ERROR,
					"After filtering, text extractor ATL has zero content from file " + System.IO.Path.Combine(searchPath, searchFile),
					"");
				if (deleteAfterCopy) {
				    deleteFile(System.IO.Path.Combine(searchPath, searchFile));
				}
                            }
			    }
                        }  catch (Exception Inner_Ex) {
                            Logger.Log(SvcLogger.LogLevel.Error,"Text Extraction failed: " + Inner_Ex.ToString());
                            LogAtlMessage(SvcLogger.LogLevel.Error,
                                          SvcLogger.AtlErrorCodes.EXCEPTION,
                                          "Text Extraction failed: " + Inner_Ex.ToString(),
                                          ""
                                          );
                        }
                    }
                } else {
                    Logger.Log(SvcLogger.LogLevel.Info,"TextExtractorAnalyzerTask No Policy Found for Text Extractor ATL");                    
                }


	    Logger.Log(SvcLogger.LogLevel.Info, "Text Extract ATL End");
        }

	/// <summary>
	/// Only an IOException is handled here. Any other exception goes up to the per-entry catch in
	/// Execute, which skips the rest of that entry.
	/// </summary>
	private void deleteFile(string filePath) 
	{

	    try {
		  CommonHelper.SafeDeleteFile(filePath, Logger);
		  Logger.Log(SvcLogger.LogLevel.Info,"TextExtractorAnalyzerTask:  Successfully deleted the file "+ filePath  + " .");
	    } catch (IOException Ex) {
		Logger.Log(SvcLogger.LogLevel.Error,"TextExtractorAnalyzerTask:  Exception while attempting to delete file " + filePath + " ." + Ex.ToString());
	    }
	}
	
	/// <summary>
	/// Each line is replaced by what PrivacyFilter.FilterText returns for it. The result keeps the
	/// same count and order as the input, so line positions match the filtered input.
	/// </summary>
	private  List<string> runBlacklistFilter(List<string> unfilteredLines, singleFileExtractorConfig myCfg)
	{
	    PrivacyFilter filterer=new PrivacyFilter(myCfg);
	    List<string> toRet = new List<string>();
	    int count = 0;
	    
	    foreach (string line in unfilteredLines) {
		string ret = filterer.FilterText(line);
		if (ret !=line){
		    toRet.Add(ret);
		} else {
		    toRet.Add(line);
		}
		count++;
	    }
	    return toRet;
	}

	/// <summary>
	/// For example, "${SystemDrive}\Logs" becomes "C:\Logs" when SystemDrive is "C:". If the
	/// variable is unset, Replace receives null and removes the token entirely.
	/// </summary>
	private string ResolveEnvVarsInPath(string searchPath)
	{
	    string result = searchPath.Replace("${ProgramFiles}", Environment.GetEnvironmentVariable("ProgramFiles"));
	    result = result.Replace("${SystemDrive}", Environment.GetEnvironmentVariable("SystemDrive"));

	    Logger.Log(SvcLogger.LogLevel.Info, "Text extractor resolved path " + searchPath + " as " + result);

	    return result;
	} 
	
	/// <summary>
	/// The name is the upper-cased identifier followed by local time in the format
	/// yyyy-MM-dd-H-mm-ss, with an unpadded hour, and then ".V8". The method returns true only when
	/// the write completes, and Execute relies on that before deleting a source file.
	/// </summary>
	private bool writeOutputFile(string outputFileName, string fileContents, AnalyzerTaskExecutionOptions options)
	{

	    string starttimestring = options.StartTime.ToString("yyyyMMddHHmmss");

	    // file name is tagged with destination filename, and a timestamp
	    string outputFileDSC = outputFileName.ToUpper() + "_" + string.Format("{0:yyyy-MM-dd-H-mm-ss}", DateTime.Now);
	    string outputFilePath = Path.Combine(options.CollectorDataLocation, outputFileDSC + WRITE_V8_EXT);


	    // The timestamp resolves to seconds, so two writes for the same identifier within one
	    // second produce the same path. The older file is removed first. If that removal fails,
	    // the method returns false and the source file is kept.
	    if (File.Exists(outputFilePath)) {

                options.Logger.Log(SvcLogger.LogLevel.Info, "File already exists. Overwriting ");

		try
		{
		    CommonHelper.SafeDeleteFile(outputFilePath, options.Logger); // Need to release from anything else first
		} catch(Exception x)
		{
                    options.Logger.Log(SvcLogger.LogLevel.Error, "couldnt delete existing data file" + x.ToString());
		    return false;
		}
	    }

	    StreamWriter sw = null;
	    try
	    {
		// The existing file has already been deleted, so OpenOrCreate starts from an empty file
		// and no old bytes can trail the new content. The parameterless UTF8Encoding writes no
		// byte-order mark.
		sw = new StreamWriter(new FileStream(outputFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite), new UTF8Encoding());
		sw.AutoFlush = true;

		//include V8 Header to generated flie
		StringBuilder dataToWrite = new StringBuilder();
		// The header comes first on its own line. The contents follow with no trailing newline,
		// since String.Join adds separators only between lines.
		dataToWrite.Append(V8Header).Append(Environment.NewLine);
		dataToWrite.Append(fileContents);
		sw.Write(dataToWrite);

		sw.Close();
		return true;
	    }
	    catch (Exception ex)
	    {
		LogAtlMessage(SvcLogger.LogLevel.Warning,
		    SvcLogger.AtlErrorCodes.GENERAL_ERROR,
		    ex.ToString(),
		    "");
	    }
	    finally
	    {
		if (sw != null) sw.Close();
	    }
	    // Reached only after an exception, which has already been logged as a warning.
	    return false;
	}
    }
}
