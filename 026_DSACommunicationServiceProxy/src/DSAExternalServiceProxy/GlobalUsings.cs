// The data types that IExternal names (DetectionResult, DownloadStatus, InstallStatus, IsLatestResult) are the
// service's own data contracts of 009/010.
global using DSAExternalService;
global using DSARestService.ClientModels;
