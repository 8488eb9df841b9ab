/*
 * Holds one module file with its versions and writes or reads it in a binary layout: file name,
 * name, exe flag, instance count, then each instance's fields. restore reads in the order save
 * writes, so the two must change together.
 */
using System.Collections.Generic;
using System.IO;

namespace Analyzer
{
    /// <summary>
    /// A module (exe or dll) seen in the sample files, with every version of its file.
    /// </summary>
    public class SampleModule
    {
        internal string _FileName;
        internal string _Name;
        internal bool _IsExe;
        /// <summary>
        /// modidx is not part of the saved layout, so restore leaves it as it was.
        /// </summary>
        internal int modidx;
        internal List<SampleModuleInstance> _Instances = new List<SampleModuleInstance>();

        public string FileName
        {
            get { return _FileName; }
        }

        public string Name
        {
            get { return _Name; }
        }

        internal void save(BinaryWriter bw)
        {
            bw.Write(_FileName);
            bw.Write(_Name);
            bw.Write(_IsExe);
            bw.Write(_Instances.Count);
            foreach (SampleModuleInstance inst in _Instances)
                inst.save(bw);
        }

        internal void restore(BinaryReader br)
        {
            _FileName = br.ReadString();
            _Name = br.ReadString();
            _IsExe = br.ReadBoolean();
            int count = br.ReadInt32();
            // The list is replaced, not appended to, so restoring twice does not double the
            // instances.
            _Instances = new List<SampleModuleInstance>(count);
            for (int i = 0; i < count; i++)
            {
                SampleModuleInstance inst = new SampleModuleInstance();
                inst.restore(br);
                _Instances.Add(inst);
            }
        }
    }
}
