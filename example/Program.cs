/*
 * Drives the node layer library from a text configuration file. Each line that is not blank and
 * not a comment names one command: database, layer, network, node or value. These load a .dbc
 * file, load a layer assembly, add a network or node to the latest loaded layer, or feed a saved
 * parameter value into that layer. Commands run in file order, so network, node and value lines
 * must follow the layer line they belong to. Afterwards every layer's tree and every defined
 * system variable is printed, and the layers are unloaded in load order before the Application is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Vector.CANalyzer;
using Vector.CANalyzer.Database;
using Vector.CANoe.NodeLayer.Configuration;
using Vector.CANoe.NodeLayer.Configuration.Parameter;
using Vector.CANoe.SystemVariables;

namespace ExampleHost
{
    /// <summary>
    /// Plays the host program's part: reads a configuration file line by line and does what each
    /// line says with the library and the stand-ins, then prints the parameter trees and the
    /// system variables and unloads the layers.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] oArguments)
        {
            // Database and layer file names in the configuration are resolved against this folder,
            // not the working directory.
            string oConfigurationPath = Path.GetFullPath(oArguments[0]);
            string oFolder = Path.GetDirectoryName(oConfigurationPath);
            DatabaseService oDatabaseService = new DatabaseService();
            SystemVariablesManager oSystemVariablesManager = new SystemVariablesManager();
            HostServices oHostServices = new HostServices();
            // One HostServices object fills all four service slots, and version 9.0 SP0 is what
            // each layer's RequiredVersion is compared with on load.
            Application oApplication = new Application(oConfigurationPath, oDatabaseService, oSystemVariablesManager,
                oHostServices, oHostServices, oHostServices, oHostServices, new ApplicationVersion(9, 0, 0));

            // Layers that loaded, in load order. The count gives each new layer its client handle
            // (1 for the first, 2 for the second), and the list drives unloading at the end.
            List<string> oLayerPaths = new List<string>();
            // The latest layer that loaded; network, node and value lines act on it. A failed
            // layer line leaves the previous one here, and before any layer loads it is null.
            NodeLayer oNodeLayer = null;
            // Assigned inside the value branch's condition, so a parameter is built only once the
            // word count is five.
            Base oParameter = null;
            int nLineNumber = 0;
            foreach (string oLine in File.ReadLines(oConfigurationPath))
            {
                ++nLineNumber;
                // At most five words, the last of which holds the rest of the line.
                string[] oWords = oLine.Trim().Split((char[])null, 5, StringSplitOptions.RemoveEmptyEntries);
                // The line counter still advances for skipped lines, so printed numbers match the
                // file.
                if (oWords.Length == 0 || oWords[0].StartsWith("#"))
                {
                    continue;
                }

                // An exception while a line is carried out is printed with the line's number; the line is
                // skipped and the run goes on.
                try
                {
                    if (oWords[0] == "database" && oWords.Length == 4)
                    {
                        oDatabaseService.Load(Path.Combine(oFolder, oWords[1]), new ApplicationChannel(int.Parse(oWords[2]), int.Parse(oWords[3])));
                    }
                    else if (oWords[0] == "layer" && oWords.Length == 2)
                    {
                        string oLayerPath = Path.Combine(oFolder, oWords[1]);
                        try
                        {
                            // The handle is one more than the number of layers loaded so far, so a
                            // failed load does not use one up.
                            oNodeLayer = oApplication.LoadNodeLayer(oLayerPath, (ulong)oLayerPaths.Count + 1);
                            // Recorded only after a successful load, so the unload loop touches
                            // only layers that exist.
                            oLayerPaths.Add(oLayerPath);
                        }
                        catch (NodelayerLoadException oException)
                        {
                            // A refused layer, for example one needing a newer application
                            // version, is reported with the library's message and the file goes
                            // on.
                            Console.WriteLine(oException.Message);
                        }
                    }
                    else if (oWords[0] == "network" && oWords.Length == 4)
                    {
                        // network <name> <bus type> <channel>, added to the current layer.
                        oNodeLayer.AddNewNetwork(oWords[1], new ApplicationChannel(int.Parse(oWords[2]), int.Parse(oWords[3])));
                    }
                    else if (oWords[0] == "node" && oWords.Length >= 4)
                    {
                        // node <network> <name> <database node> [rest]: with five words the last
                        // one (the rest of the line) is passed as the optional argument; with
                        // four, null is passed.
                        oNodeLayer.Networks[oWords[1]].AddNewNode(oWords[2], oWords[3], oWords.Length == 5 ? oWords[4] : null);
                    }
                    else if (oWords[0] == "value" && oWords.Length == 5 && (oParameter = MakeParameter(oWords[2], oWords[3], oWords[4])) != null)
                    {
                        // value <namespace> <name> <type> <text>: updates the addressed parameter
                        // or adds it as legacy. An unknown type makes MakeParameter return null,
                        // so the line falls through to "not understood".
                        oNodeLayer.AddAsLegacyParameterOrUpdateParameterValue(oWords[1], oParameter);
                    }
                    else
                    {
                        Console.WriteLine("Line " + nLineNumber + " not understood: " + oLine);
                    }
                }
                catch (Exception oException)
                {
                    Console.WriteLine("Line " + nLineNumber + ": " + oException.Message);
                }
            }

            // Each layer prints its name, then its tree through PrintTreeLine.
            foreach (NodeLayer oLayer in oApplication.NodeLayers)
            {
                Console.WriteLine(oLayer.Name);
                oLayer.Traverse(PrintTreeLine);
            }
            foreach (KeyValuePair<string, ulong> oVariable in oSystemVariablesManager.Variables)
            {
                Console.WriteLine("System variable " + oVariable.Key + " defined by client " + oVariable.Value);
            }

            // Unloading by path runs each plug-in's Finalize; the Application is disposed only
            // after all layers are gone.
            foreach (string oLayerPath in oLayerPaths)
            {
                oApplication.UnloadNodeLayer(oLayerPath);
            }
            oApplication.Dispose();
        }

        /// <summary>
        /// A saved parameter, made with the constructor that takes a name and a default; null for
        /// a type that is not known.
        /// </summary>
        private static Base MakeParameter(string oName, string oType, string oText)
        {
            switch (oType)
            {
                case "Integer":
                    // Integer and Float text is parsed against the full range of its type, so the
                    // range check never rejects a number of that size. For example, Integer "42"
                    // gives a parameter whose saved value is 42.
                    return new IntegerParameter(oName, IntegerParameter.ParseValue(Int64.MinValue, oText, Int64.MaxValue));
                case "Float":
                    return new DoubleParameter(oName, DoubleParameter.ParseValue(Double.MinValue, oText, Double.MaxValue));
                case "String":
                    return new StringParameter(oName, oText);
            }
            return null;
        }

        /// <summary>
        /// Traverse calls this with a parameter, or with null when a holder is entered (bBefore
        /// true) or left. Only entries are printed, so each holder appears once. The indent is two
        /// spaces per depth plus two, so depth 0 gets 2 and depth 2 gets 6. Returning true keeps
        /// the walk going.
        /// </summary>
        private static bool PrintTreeLine(ParameterHolder oParameterHolder, Base oParameter, bool bBefore, ushort nDepth, ushort nIndex)
        {
            string oIndent = new string(' ', 2 * (nDepth + 1));
            if (oParameter != null)
            {
                Console.WriteLine(oIndent + oParameter.Name + " = " + oParameter.ValueObject);
            }
            else if (bBefore)
            {
                Console.WriteLine(oIndent + oParameterHolder.Name);
            }
            return true;
        }
    }
}
