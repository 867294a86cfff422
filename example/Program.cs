/*
 * Runs the multi-configuration function once outside the host and dumps what it left, so a data
 * file can be tried without the host. Every read goes through Print, which joins PARAMETERS_PATH
 * to a relative path and shows the attribute as text. The exit code follows the function's answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ArchitectureLayer.Architecture;
using ATV32ParametersManager;
using DD.SysDev.Architecture;

namespace Example
{
    /// <summary>
    /// Does the host's part: makes the kernel and the drive from a data file (the first argument,
    /// else the stand-in drive's), runs the function on the drive, and prints what it left.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Prefix for every Print path: "RAM|PRM#CHM|ATB#Value" becomes
        /// "MDL#DeviceParameters|CFG#RAM|PRM#CHM|ATB#Value".
        /// </summary>
        private const string PARAMETERS_PATH = "MDL#DeviceParameters|CFG#";

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that opens the function's
        /// modal screen.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            string dataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drive.txt");
            DeviceBrick drive = new DeviceBrick(new Kernel(), dataFile);
            bool result = new ATV32MultiConfiguration.ATV32MultiConfiguration(drive).Execute();

            Console.WriteLine("Result: " + result);
            foreach (string parameterId in new[] { "CHM", "CNF1", "CNF2", "CNFS" })
            {
                Print(drive, parameterId, "RAM|PRM#" + parameterId + "|ATB#Value");
            }
            for (int i = 0; i < 3; i++)
            {
                Print(drive, "ConfName" + i, "CfgConfigNameZoneVar|PRM#ConfigurationName|ATB#ConfName" + i);
            }
            Print(drive, "CONFMODE default", "ConfModeInfo|PRM#CONFMODE|ATB#DefaultValue");
            // IsMultiConf exists only on ATV32ParametersManagerPort, so the base-typed
            // ParametersManager is cast; the DeviceBrick built above holds that port.
            Console.WriteLine("IsMultiConf: " + ((ATV32ParametersManagerPort)drive.ParametersManager).IsMultiConf);
            foreach (KeyValuePair<string, object> driveValue in drive.ProtocolsManager.DriveValues)
            {
                Console.WriteLine("On the drive: " + driveValue.Key + " = " + driveValue.Value);
            }
            // 0 when the function answered true, 1 otherwise.
            return result ? 0 : 1;
        }

        private static void Print(DeviceBrick drive, string name, string path)
        {
            // GetAttribute gives null for a path the drive's data does not hold, and AsString then
            // throws.
            Console.WriteLine(name + ": " + drive.ParametersManager.GetAttribute(PARAMETERS_PATH + path).AsString());
        }
    }
}
