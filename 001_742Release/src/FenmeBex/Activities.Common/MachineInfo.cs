/*
 * Builds a one-line summary of the machine name and the free space on each ready drive. Errors are
 * traced, and whatever was built so far is returned.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;


namespace FenmeBex.Activities.Common
{
    public class MachineInfo
    {

        private PerformanceCounter cpuCounter;
        private PerformanceCounter ramCounter;
        public MachineInfo()
        {
            Trace.TraceInformation("1");
        }
        public string GetCommonInfo()
        {
            StringBuilder str = new StringBuilder();
            try
            {
                str.AppendFormat("Machine: {0}; ", Environment.MachineName);
                foreach (DriveInfo d in DriveInfo.GetDrives())
                {
                    if (d.IsReady)
                        str.AppendFormat("Drive {0}: {1:0.##} GB; ", d.Name, d.TotalFreeSpace / 1024 / 1024 / 1024);
                }               
            }
            catch (Exception ex)
            {
                Trace.TraceError("GetCommonInfo. Error: {0}", ex.Message);
            }
            return str.ToString();
        }
    }

}
