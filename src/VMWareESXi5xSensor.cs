/*
 * Runs a command-line sensor that logs into a vSphere web service, reads live performance counters
 * for one virtual machine, host or other inventory entity, and prints them as a <prtg> XML
 * document whose exit code gives the status. Main parses the arguments into static fields, then
 * connects and stores the ServiceContent and session cookie for every later call. It then either
 * lists entity names and IDs, or finds the entity whose managed object ID matches and collects its
 * counters. Results build up in the static sXmlInput string. PrintOutput logs out, writes either
 * the accumulated results or an error document, and always ends the process. Every path that
 * produces output therefore finishes the run at that point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using VMWare.VimService;
using System.Net;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Web.Services.Protocols;

namespace VMwarevCenter5xSensor
{
    /// <summary>
    /// All state is static except the connection fields, so the static helpers (getProperties,
    /// PrintOutput, handlePowerOffState) depend on connect having already set _service.
    /// </summary>
    class VMWareESXi5xSensor
    {
        #region Variables Declaration

        /// <summary>
        /// ServiceContent returned by connect; it supplies the performance manager, the property
        /// collector, the root folder and the about info that the other methods read.
        /// </summary>
        protected VMWare.VimService.ServiceContent _sic;
        /// <summary>
        /// Shared web service proxy. Its CookieContainer carries the login session, so every call
        /// after connect runs as the logged-in user.
        /// </summary>
        private static VimService _service;
        private UserSession _session;
        /// <summary>
        /// Reference to the ServiceInstance object, used both for the first RetrieveServiceContent
        /// call and for reading the server clock.
        /// </summary>
        protected ManagedObjectReference _svcRef = new ManagedObjectReference();

        //For Logging
        private static DateTime startTime = DateTime.Now;
        /// <summary>
        /// LogMessageToFile writes nothing unless this is true.
        /// </summary>
        private static bool debug = false;

        //Command line Variables

        private static String _user = String.Empty;
        private static String _password = String.Empty;
        private static String _url = String.Empty;
        private static String _option = String.Empty;
        private static String _moid = String.Empty;
        private static String _alarm = String.Empty ;
        /// <summary>
        /// Number of seconds used both as the length of the sampling window and as the interval ID
        /// passed to the performance queries; -i= overrides the default of 20.
        /// </summary>
        private static int _interval = 20;
        private static string casetype = String.Empty;
        /// <summary>
        /// Accumulated output document. Main compares it against this exact starting text to detect
        /// that no entity matched, so anything appended before that check changes the result.
        /// </summary>
        private static string sXmlInput = "<prtg>" + Environment.NewLine;
        /// <summary>
        /// Exit code convention used by PrintOutput: 0 or 1 print the collected results (1 adds a
        /// warning), and 2 or higher print only an error element and message.
        /// </summary>
        private static int iExitCode = 0;
        /// <summary>
        /// MOID of the entity currently being processed; printEntityCounters and
        /// handlePowerOffState compare it against _moid, the ID requested on the command line.
        /// </summary>
        private static String moid = string.Empty;
        private static String _VMorHost = String.Empty;
        private static String sErrorMessage = String.Empty;

        //Performance Counters required for the sensor
        static string[] stats = new string[] { "cpu", "datastore", "datastore", "disk", "disk", "disk", "mem", "mem", "power", "net", "net", "net" };
        /// <summary>
        /// Parallel to stats: index p pairs a counter group with a counter name, for example
        /// stats[1] and types[1] select datastore.totalReadLatency. Both arrays must keep the same
        /// length and order.
        /// </summary>
        static string[] types = new string[] { "usage", "totalReadLatency", "totalWriteLatency", "write", "read", "usage", "active", "consumed", "power", "usage", "received", "transmitted" };

        #endregion

        /// <summary>
        /// MainEntry point for the application.
        /// </summary>
        private static void Main(String[] args)
        {
            // Argument parsing can end the process through ShowHelp before any connection is
            // attempted.
            CheckCommandLineArguments(args);
            try
            {
                VMWareESXi5xSensor vmWare = new VMWareESXi5xSensor();
                vmWare.LogMessageToFile("instantiated");
                // If connecting fails, connect itself prints an error with code 2 and exits, so
                // the following steps run only with a live session.
                vmWare.connect(_url, _user, _password);
                vmWare.LogMessageToFile("Connected");
                // _option holds the first three characters of the option argument, or "-h" for the
                // two-character host switch, as set in CheckCommandLineArguments.
                if (_option.Equals(@"-l="))
                {
                    if (_VMorHost.Equals("vm"))
                    {
                        vmWare.printListofVMOrHostNames("VirtualMachine");
                    }
                    else if (_VMorHost.Equals("host"))
                    {
                        vmWare.printListofVMOrHostNames("HostSystem");
                    }
                    else
                    {
                        ShowHelp();
                    }
                }
                else if (_option.Equals(@"-h"))
                {
                    // Storing the host's MOID in _moid lets the ID filter in printEntityCounters
                    // select exactly this host.
                    _moid = vmWare.getHostMOID();
                    vmWare.printEntityCounters("HostSystem");
                }
                else if (_option.Equals(@"-m="))
                {
                    if(String.IsNullOrEmpty(_moid))
                    {
                        iExitCode= 2;
                        sErrorMessage = "MOID should not be empty";
                        PrintOutput(iExitCode);
                    }
                    else
                    {
                        // A MOID that starts or ends with "host" is tried as a HostSystem first.
                        // Because a successful match prints and exits, the entity-type calls below
                        // run only while nothing has matched.
                        if (_moid.StartsWith("host") || _moid.EndsWith("host"))
                        {
                            vmWare.printEntityCounters("HostSystem");
                        }

                        // Each call returns normally only if no entity of that type has the
                        // requested MOID or nothing was printed, so the types are searched in this
                        // order until one ends the process.
                        vmWare.printEntityCounters("VirtualMachine");
                        vmWare.printEntityCounters("Datacenter");
                        vmWare.printEntityCounters("ClusterComputeResource");
                        vmWare.printEntityCounters("Datastore");
                        vmWare.printEntityCounters("ComputeResource");
                        // sXmlInput still equal to its initial value means no call above appended
                        // anything, so the MOID matched nothing.
                        if (sXmlInput.Equals("<prtg>" + Environment.NewLine))
                        {
                            iExitCode = 2;
                            sErrorMessage = "No machine found with the given MOID: "+_moid;
                            PrintOutput(iExitCode);
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled deeper, for example from the web service, becomes exit
                // code 3 with the exception message as the error text.
                iExitCode = 3;
                sErrorMessage = ex.Message;
                PrintOutput(iExitCode);
            }
        }


        /// <summary>
        /// Prints the help information.
        /// </summary>
        private static void ShowHelp()
        {
            // The file description and product version are read from the running executable, so
            // the usage text shows the program's actual file name and build.
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string sHelp = "Usage:" + Environment.NewLine +
                        Environment.NewLine +
                        fvi.FileDescription + " -s=<Name/IP address of vCenter/ESXi 5.x Server>" +
                        "   -h|-l=<vm/host>|-m=<MOID of vm/Host> [-i=<int>] -u=<username> " +
                        "  -p=<password>" + Environment.NewLine +
                        Environment.NewLine +
                        "-s=\tName or IP of the computer running vCenter/ESXi 5.x server." +
                        Environment.NewLine +
                        Environment.NewLine +
                        "-h\t  To get the host(VMware ESXi 5.x server) statistics"+ Environment.NewLine + 
                        Environment.NewLine + 
                        "-l=\t 'vm' to get the list of virtual machines running on VCenter/ESXi 5.x server"+ Environment.NewLine +
                        "     " +
                        "\t  or 'host' to get the list of hosts running on VCenter/ESXi 5.x server" + Environment.NewLine +
                        Environment.NewLine +
                        "-m=\tMOID of the virtual machine/Host to get the statistics " +
                        "running on vCenter/ESXi 5.x server " + Environment.NewLine +
                        "-u=\tUsername of the user account that has access to the computer " +
                        "running vCenter/ESXi 5.x server" + Environment.NewLine +
                        "-p=\tPassword of the user account that has access to the computer " +
                        "running vCenter/ESXi 5.x server" + Environment.NewLine +
                        Environment.NewLine + "optional parameters:" + Environment.NewLine +
                        "-a=\tAlarmhandling if a virtual machine is powered off, defaults to 'ignore' valid values are 'ignore', 'warn' or 'error'" + Environment.NewLine +
                        "-i=\tInterval for retrieving performancedata, defaults to 20 sec" + Environment.NewLine +
                        Environment.NewLine +
                        "Returns:" + Environment.NewLine +
                        "Various channels of Virtual machine/Host running on vCenter/ESXi 5.x server";
            // Tabs are replaced with six spaces so the usage columns line up the same on any
            // console.
            sHelp = sHelp.Replace("\t", "      ");
            String info = String.Format("{0} {1}.{2}.{3} - Lordalix AG", fvi.FileDescription, fvi.ProductMajorPart, fvi.ProductMinorPart, fvi.ProductBuildPart);
            Console.WriteLine(info);
            Console.WriteLine(sHelp);
            // ShowHelp always ends the process with code 1, so nothing after a call to it runs.
            Environment.Exit(1);
        }

        private static void PrintTest()
        {
            // Prints a fixed list of character pairs, one per line, with each tab widened to
            // spaces, and then exits with code 1. The -t switch uses it to check how the console
            // shows these characters.
            string sText = "Ae\tÄ, ae\tä, Oe\tÖ, oe\tö, Ue\tÜ, ue\tü, ss\tß, at\t@, eur\t€ ".Replace("\t", "      ").Replace(", ", Environment.NewLine);
            Console.WriteLine(sText);
            Environment.Exit(1);
        }

        /// <summary>
        /// Returns the MOID of the first HostSystem found under the root folder. This is meant for
        /// a server whose product name starts with "VMware ESX"; for any other server it prints an
        /// error with code 2 and exits.
        /// </summary>
        private String getHostMOID()
        {
            String hostMOID = "";
            if (_sic.about.name.StartsWith("VMware ESX"))
            {
                // A null root makes GetContentsRecursively start from the root folder and walk the
                // whole inventory.
                ArrayList hosts = GetDecendentMoRefs(null, "HostSystem");
                // Each record is an object[] of {ManagedObjectReference, name}, so element 0 is
                // the reference.
                ManagedObjectReference hmor = (ManagedObjectReference)((object[])hosts[0])[0];
                hostMOID = hmor.Value;
            }
            else
            {
                sErrorMessage = "This command line works for ESX or ESXi server, you're expected to provide a ESX/ESXi 4.x or 5.x server ip address/name.";
                iExitCode = 2;
                PrintOutput(iExitCode);
            }
            return hostMOID;
        }


        /// <summary>
        /// To print the Xml for all the counters required for that entity(Virtual machine/Host/Data center/Data Store/Computer resource).
        /// </summary>
        /// <param name="entityType"></param>
        private void printEntityCounters(String entityType)
        {
            int id;
            ManagedObjectReference perfMgr = _sic.perfManager;

            // The full counter catalogue is read from the performance manager; the loops below
            // keep only the counters named in stats and types.
            PerfCounterInfo[] perfCounterInfo = (PerfCounterInfo[])getObjectProperty(perfMgr, "perfCounter");
            Hashtable counterTypebyID = new Hashtable();
            Hashtable unitsbyID = new Hashtable();

            LogMessageToFile("PrintEntityCounters_initialisedPerfCounters");
            for (int p = 0; p < stats.Length; p++)
            {
                for (int cnt = 0; cnt < perfCounterInfo.Length; cnt++)
                {
                    // A counter is kept only if its group, name and average rollup all match, so
                    // each stats/types pair selects at most the average form of that counter.
                    if (stats[p].Equals(perfCounterInfo[cnt].groupInfo.key) && 
                        types[p].Equals(perfCounterInfo[cnt].nameInfo.key) && 
                        perfCounterInfo[cnt].rollupType.ToString().Equals("average"))
                    {
                        // The power counter is skipped for virtual machines, so it appears only
                        // for the other entity types.
                        if (!(entityType.Equals("VirtualMachine") && (stats[p].Equals("power"))))
                        {
                            PerfCounterInfo info = perfCounterInfo[cnt];
                            id = info.key;
                            // Counter ID maps to "group.name", for example "cpu.usage", and a
                            // second table maps the same ID to the unit key. Hashtable.Add throws
                            // if the same ID is added twice.
                            counterTypebyID.Add(id, (info.groupInfo.key + "." + info.nameInfo.key));
                            unitsbyID.Add(id, info.unitInfo.key);
                        }
                    }
                }
            }
            LogMessageToFile("PrintEntityCounters_collectedPerfByIDAndUnits");
            ManagedObjectReference target = null;
            // Lists every entity of this type under the root folder; the MOID filter below then
            // narrows it to the requested one.
            ArrayList records = GetDecendentMoRefs(null, entityType);
            if (records != null && records.Count > 0)
            {
                for (int i = 0; i < records.Count; i++)
                {
                    target = (ManagedObjectReference)((object[])records[i])[0];
                    // With a non-empty _moid, every entity except the requested one is skipped. An
                    // empty _moid lets every entity through.
                    if (_moid != null && _moid.Length > 0 && _moid != target.Value)
                        continue;

                    // The window is measured on the server's clock: with the default interval of
                    // 20, it covers the 20 seconds before the server's current time.
                    DateTime time = _service.CurrentTime(_svcRef);
                    DateTime startTime = time.Subtract(new TimeSpan(0, 0, _interval));
                    LogMessageToFile("PrintEntityCounters_retrievedServerTime");
                    Int32 sampleIntervalId = _interval;
                    // Asks which metrics the entity actually has in this window. An empty or null
                    // answer is treated like a powered-off entity, in the else branch at the end.
                    PerfMetricId[] Ids = _service.QueryAvailablePerfMetric(perfMgr, target, startTime, false, time, false, sampleIntervalId, true);
                    LogMessageToFile("PrintEntityCounters_retrievedAvailablePerfMetrics");
                    if (Ids != null && Ids.Length > 0)
                    {
                        PerfQuerySpec query = new PerfQuerySpec();
                        query.metricId = Ids;
                        // Only the latest sample is requested, so each metric series is expected
                        // to hold a single value.
                        query.maxSample = 1;
                        query.maxSampleSpecified = true;
                        query.intervalId = sampleIntervalId;
                        query.intervalIdSpecified = true;
                        PerfQuerySpec[] qSpecs = new PerfQuerySpec[] { query };

                        if (target != null)
                        {
                            if (entityType.Equals("HostSystem"))
                            {
                                query.entity = target;
                                // For hosts the MOID comes from the entity itself. For other types
                                // _moid is copied, so the equality check that follows holds
                                // whenever the ID filter above let the entity through.
                                moid = target.Value;
                            }
                            else
                            {
                                query.entity = target;
                                moid = _moid;
                            }
                            if (moid == _moid)
                            {
                                if (query.entity != null)
                                {
                                    // QueryPerf returns one PerfEntityMetric per entity in qSpecs,
                                    // and here that is just the target.
                                    PerfEntityMetricBase[] pValues = _service.QueryPerf(perfMgr, qSpecs);

                                    if (pValues != null && pValues.Length > 0)
                                    {
                                        for (int m = 0; m < pValues.Length; m++)
                                        {
                                            String value;
                                            int isFloat;
                                            PerfEntityMetric pem = (PerfEntityMetric)pValues[m];
                                            PerfMetricSeries[] vals = pem.value;

                                            if (vals != null)
                                            {
                                                Dictionary<string, string> channels = new Dictionary<String, String>();
                                                // For each selected counter, the first series
                                                // carrying that counter ID supplies the value. The
                                                // break statements stop at the first match, so
                                                // further instances of the same counter are ignored.
                                                foreach (DictionaryEntry entry in counterTypebyID)
                                                {
                                                    bool match = false;
                                                    for (int j = 0; j < vals.Length; j++)
                                                    {
                                                        // The cast assumes integer series, which is what a
                                                        // query without a format setting is read as here.
                                                        PerfMetricIntSeries val = (PerfMetricIntSeries)vals[j];
                                                        long[] longs = val.value;
                                                        for (int c = 0; c < longs.Length; c++)
                                                        {
                                                            string instance = val.id.instance;
                                                            value = longs[c].ToString();
                                                            id = val.id.counterId;
                                                            if (Convert.ToInt32(entry.Key) == id)
                                                            {
                                                                match = true;
                                                                // Turns "group.name" into a display channel name.
                                                                // Unknown keys fall back to the raw "group.name"
                                                                // string, so the channel still gets a label.
                                                                String groupNameKey = getPerformenceCounter(counterTypebyID[id].ToString());
                                                                LogMessageToFile("PrintEntityCounters_retrievedDedicatedPerformanceCounter");
                                                                if (groupNameKey == null)
                                                                {
                                                                    groupNameKey = counterTypebyID[id].ToString();
                                                                }
                                                                // CPU usage is not taken from the counter sample. It
                                                                // is recomputed as a percentage of capacity from the
                                                                // entity's summary, measured in MHz.
                                                                if (entry.Value.ToString().Equals("cpu.usage"))
                                                                {
                                                                    double totalCpuCapacity;
                                                                    double usage = 0;
                                                                    if (entityType.Equals("VirtualMachine"))
                                                                    {
                                                                        ManagedObjectReference mor = query.entity;
                                                                        VirtualMachineSummary sum = (VirtualMachineSummary)getProperties(mor, new String[] { "summary" })[0];
                                                                        usage = Convert.ToInt32(sum.quickStats.overallCpuUsage);
                                                                        // For example, overallCpuUsage 500 and maxCpuUsage
                                                                        // 2000 give 500 / (2000 / 100) = 25. When
                                                                        // maxCpuUsage is 0, capacity becomes the vCPU count
                                                                        // times the host's per-core MHz: 2 vCPUs on a 2400
                                                                        // MHz host gives 4800.
                                                                        totalCpuCapacity = Convert.ToInt32(sum.runtime.maxCpuUsage);
                                                                        if (totalCpuCapacity == 0)
                                                                        {
                                                                            double numCpu = Convert.ToInt32(sum.config.numCpu);
                                                                            ManagedObjectReference mr = sum.runtime.host;
                                                                            Object[] result = getProperties(mr, new String[] { "summary.hardware.cpuMhz" });
                                                                            double cpuMhz = Convert.ToInt32(result[0]);
                                                                            totalCpuCapacity = numCpu * cpuMhz;
                                                                        }
                                                                        LogMessageToFile("PrintEntityCounters_calculatedCpuUsage");
                                                                    }
                                                                    else if (entityType.Equals("HostSystem"))
                                                                    {
                                                                        ManagedObjectReference mor = query.entity;
                                                                        HostListSummary hls = (HostListSummary)getProperties(mor, new String[] { "summary" })[0];

                                                                        int cpuMhz = Convert.ToInt32(hls.hardware.cpuMhz);
                                                                        int numberOfCores = Convert.ToInt32(hls.hardware.numCpuCores);

                                                                        // Host capacity is the per-core clock times the core
                                                                        // count. For example, 2400 MHz with 8 cores gives
                                                                        // 19200, and a usage of 4800 gives 25 percent.
                                                                        totalCpuCapacity = (cpuMhz * numberOfCores);
                                                                        usage = Convert.ToInt32(hls.quickStats.overallCpuUsage);
                                                                    }
                                                                    else
                                                                    {
                                                                        // For other entity types usage stays 0 and the
                                                                        // sample value only serves as the divisor, so the
                                                                        // computed percentage is 0.
                                                                        totalCpuCapacity = longs[c];
                                                                    }

                                                                    double percentUsage = (usage / (totalCpuCapacity / 100));
                                                                    percentUsage = Math.Round(percentUsage, 2);
                                                                    // The en-US culture fixes the decimal separator to a
                                                                    // point, whatever the machine's locale, for example
                                                                    // "25.5".
                                                                    value = percentUsage.ToString(new System.Globalization.CultureInfo("en-US"));
                                                                    isFloat = 1;
                                                                }
                                                                else
                                                                {
                                                                    value = longs[c].ToString();
                                                                    isFloat = 0;
                                                                }
                                                                // Appends this counter's result element to channels
                                                                // under its channel name. A second counter with the
                                                                // same channel name would make Dictionary.Add throw.
                                                                channels = translateUnits(channels, groupNameKey, (String)unitsbyID[id], value, isFloat);
                                                                LogMessageToFile("PrintEntityCounters_translatedUnits");
                                                                break;
                                                            }
                                                        }
                                                        
                                                        if (match)
                                                            break;
                                                    }
                                                }

                                                // ConstructXMLTree puts CPU usage first. If CPU
                                                // usage is absent it prints an error and exits
                                                // instead of returning.
                                                ConstructXMLTree(channels);
                                                LogMessageToFile("PrintEntityCounters_constructedXmlTree");
                                            }
                                        }
                                        // Reached only after every metric entity has been written,
                                        // and it ends the run with the collected results.
                                        iExitCode = 0;
                                        PrintOutput(iExitCode);
                                    }
                                    else
                                    {
                                        // When the query returned no values, the power state
                                        // decides between the powered-off output and a code-2 "not
                                        // available" error.
                                        Object powerState = getProperties(query.entity, new String[] { "runtime.powerState" })[0];
                                        if (Convert.ToString(powerState).Equals("poweredOff"))
                                        {
                                            handlePowerOffState(target, Ids, sampleIntervalId, entityType);
                                        }
                                        else
                                        {
                                            sErrorMessage = "Performance statistics not available for this entity!";
                                            iExitCode = 2;
                                            PrintOutput(iExitCode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        handlePowerOffState(target, Ids, sampleIntervalId, entityType);
                    }
                }
            }
        }

        /// <summary>
        /// Handles an entity that has no performance data and is treated as powered off. It acts
        /// only when the entity's MOID equals _moid. A virtual machine gets zero-valued channels,
        /// with the status set by _alarm. Any other entity type gets the "Host is powered Off"
        /// error with code 2.
        /// </summary>
        public static void handlePowerOffState(ManagedObjectReference mor, PerfMetricId[] Ids, int intervalID, String entityType)
        {
            PerfQuerySpec query = new PerfQuerySpec();
            query.entity = mor;
            query.metricId = Ids;
            query.maxSample = 1;
            query.maxSampleSpecified = true;
            query.intervalId = intervalID;
            query.intervalIdSpecified = true;
            if (mor != null)
            {
                bool isVM = false;
                if (entityType.Equals("VirtualMachine"))
                {
                    isVM = true;
                }
                moid = mor.Value;
                if (moid.Equals(_moid))
                {
                    if (isVM)
                    {
                        String warning = String.Empty;
                        try
                        {
                            // -a= sets the mode: ignore gives exit 0, warn gives exit 1 and a
                            // warning on the CPU channel, and error gives exit 2, which makes
                            // PrintOutput print only the error message. Any other value leaves
                            // iExitCode as it was.
                            switch (_alarm)
                            {
                                case "ignore":
                                    iExitCode = 0;
                                    break;
                                case "warn":
                                    iExitCode = 1;
                                    warning = "<warning>1</warning>" + Environment.NewLine;
                                    break;
                                case "error":
                                    iExitCode = 2;
                                    sErrorMessage = "The Virtual Machine is powered Off...!";
                                    break;
                            }
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            Environment.Exit(2);
                        }
                        String newLine = Environment.NewLine;
                        // Writes the same channel names and units a running VM would produce, all
                        // with value 0, so the set of channels stays the same whether the VM is on
                        // or off.
                        sXmlInput = sXmlInput + "<result>" + newLine +
                                 "<channel>CPU usage</channel>" + newLine +
                                 "<unit>CPU</unit>" + newLine +
                                 "<float>1</float>" + newLine +
                                 "<value>0</value>" + newLine +
                                 warning +
                             "</result>" + newLine +
                        "<result>" + newLine +
                                 "<channel>Datastore total WriteLatency</channel>" + newLine +
                                 "<unit>TimeResponse</unit>" + newLine +
                                 "<float>0</float>" + newLine +
                                 "<value>0</value>" + newLine +
                             "</result>" + newLine +
                        "<result>" + newLine +
                                 "<channel>Memory active</channel>" + newLine +
                                 "<unit>BytesMemory</unit>" + newLine +
                                 "<VolumeSize>KiloByte</VolumeSize>" + newLine +
                                 "<float>0</float>" + newLine +
                                 "<value>0</value>" + newLine +
                             "</result>" + newLine +
                        "<result>" + newLine +
                                 "<channel>Memory consumed</channel>" + newLine +
                                 "<unit>BytesMemory</unit>" + newLine +
                                 "<VolumeSize>KiloByte</VolumeSize>" + newLine +
                                 "<float>0</float>" + newLine +
                                 "<value>0</value>" + newLine +
                             "</result>" + newLine +
                        "<result>" + newLine +
                                 "<channel>Network transmitted</channel>" + newLine +
                                 "<unit>SpeedNet</unit>" + newLine +
                                 "<VolumeSize>KiloByte</VolumeSize>" + newLine +
                                 "<float>0</float>" + newLine +
                                 "<value>0</value>" + newLine +
                             "</result>" + newLine +
                        "<result>" + newLine +
                                 "<channel>Network received</channel>" + newLine +
                                 "<unit>SpeedNet</unit>" + newLine +
                                 "<VolumeSize>KiloByte</VolumeSize>" + newLine +
                                 "<float>0</float>" + newLine +
                                 "<value>0</value>" + newLine +
                             "</result>" + newLine +
                        "<result>" + newLine +
                                 "<channel>Datastore total ReadLatency</channel>" + newLine +
                                 "<unit>TimeResponse</unit>" + newLine +
                                 "<float>0</float>" + newLine +
                                 "<value>0</value>" + newLine +
                             "</result>" + newLine +
                        "<result>" + newLine +
                                 "<channel>Network usage</channel>" + newLine +
                                 "<unit>SpeedNet</unit>" + newLine +
                                 "<VolumeSize>KiloByte</VolumeSize>" + newLine +
                                 "<float>0</float>" + newLine +
                                 "<value>0</value>" + newLine +
                             "</result>" + newLine;

                        if (entityType.Equals("HostSystem"))
                        {
                            sXmlInput = sXmlInput + "<result>" + newLine +
                                     "<channel>Power</channel>" + newLine +
                                     "<unit>Custom</unit>" + newLine +
                                     "<CustomUnit>watt</CustomUnit>" + newLine +
                                     "<float>0</float>" + newLine +
                                     "<value>0</value>" + newLine +
                                 "</result>" + newLine;
                        }
                        PrintOutput(iExitCode);
                    }
                    else
                    {
                        sErrorMessage = "The Host is powered Off...!";
                        iExitCode = 2;
                        PrintOutput(iExitCode);
                    }
                }
            }
        }

        /// <summary>
        /// To translate a counter value to its channel entry.
        /// </summary>
        private static Dictionary<string, string> translateUnits(Dictionary<string, string> channels, string channel, string unit, string data, int isFloat)
        {
            String prtgUnit;
            String volume = String.Empty;
            String values = String.Empty;
            String result = String.Empty;
            bool custom = false;
            switch (unit)
            {
                case "watt":
                    prtgUnit = unit;
                    custom = true;
                    break;
                case "kiloBytesPerSecond":
                    // The choice here depends on the display name from getPerformenceCounter:
                    // channels starting with "Network" or "Disk" get the speed units. Any other
                    // channel falls back to a custom unit, which shows the value before the ×1024
                    // scaling.
                    if (channel.StartsWith("Network"))
                    {
                        prtgUnit = "SpeedNet";
                        volume = "<VolumeSize>KiloByte</VolumeSize>" + Environment.NewLine;
                    }
                    else if (channel.StartsWith("Disk"))
                    {
                        prtgUnit = "SpeedDisk";
                        volume = "<VolumeSize>MegaByte</VolumeSize>" + Environment.NewLine;
                    }
                    else
                    {
                        custom = true;
                        prtgUnit = unit;
                    }
                    // Convert.ToInt64 throws on text that is not a whole number, such as the
                    // formatted CPU percentage. That is fine here, because only kilobyte units
                    // reach this line.
                    values = ((Convert.ToInt64(data)) * 1024).ToString();
                    break;
                case "millisecond":
                    prtgUnit = "TimeResponse";
                    values = data;
                    break;
                case "kiloBytes":
                    volume = "<VolumeSize>KiloByte</VolumeSize>" + Environment.NewLine;
                    prtgUnit = "BytesMemory";
                    values = ((Convert.ToInt64(data)) * 1024).ToString();
                    break;
                case "percent":
                    prtgUnit = "CPU";
                    values = data;
                    break;
                default:
                    custom = true;
                    prtgUnit = unit;
                    break;
            }
            result = "<result>" + Environment.NewLine;

            if (custom)
            {
                result = result +
                    "<channel>" + channel + "</channel>" + Environment.NewLine +
                    "<unit>Custom</unit>" + Environment.NewLine +
                    "<CustomUnit>" + prtgUnit + "</CustomUnit>" + Environment.NewLine +
                    "<float>" + isFloat + "</float>" + Environment.NewLine +
                    "<value>" + data + "</value>" + Environment.NewLine;
            }
            else
            {
                result = result +
                    "<channel>" + channel + "</channel>" + Environment.NewLine +
                    "<unit>" + prtgUnit + "</unit>" + Environment.NewLine +
                    volume +
                    "<float>" + isFloat + "</float>" + Environment.NewLine +
                    "<value>" + values + "</value>" + Environment.NewLine;
            }

            result = result +
                "</result>" + Environment.NewLine;

            // Dictionary.Add throws ArgumentException if the channel name is already present;
            // callers pass the same dictionary back in for each counter.
            channels.Add(channel, result);
            return channels;
        }


        /// <summary>
        /// To construct the XML for the list of channels in the dictionary.
        /// </summary>
        private static void ConstructXMLTree(Dictionary<string, string> channels)
        {
            try
            {
                sXmlInput = sXmlInput + channels["CPU usage"];
                channels.Remove("CPU usage");
            }
            catch (KeyNotFoundException)
            {
                sErrorMessage = "Performance statistics not available for this entity!";
                iExitCode = 2;
                PrintOutput(iExitCode);
            }

            foreach (KeyValuePair<string, string> entry in channels)
            {
                sXmlInput = sXmlInput + entry.Value;
            }
        }

        /// <summary>
        /// Ends every run. It logs out of the session and ignores any failure, which also covers
        /// the case where the connection was never made. It then writes to the console and exits
        /// with the given code. Codes below 2 print the accumulated results closed with an OK text.
        /// Codes of 2 or more replace the output with an error document holding the code and
        /// sErrorMessage.
        /// </summary>
        private static void PrintOutput(int iExitCode)
        {
            ManagedObjectReference serviceInstance = new ManagedObjectReference();
            serviceInstance.type = "ServiceInstance";
            serviceInstance.Value = "ServiceInstance";
            try
            {
                ServiceContent serviceContent = _service.RetrieveServiceContent(serviceInstance);
                _service.Logout(serviceContent.sessionManager);
            }
            catch(Exception)
            {
            }
            if (iExitCode < 2)
            {
                sXmlInput = sXmlInput + "<text>OK</text>" + Environment.NewLine + "</prtg>";
                Console.WriteLine(sXmlInput);
                Environment.Exit(iExitCode);
            }
            else
            {
                sErrorMessage = "<prtg>" + Environment.NewLine +
                                "<error>" + iExitCode + "</error>" + Environment.NewLine +
                                "<text>" + sErrorMessage + "</text>" + Environment.NewLine +
                                "</prtg>";
                Console.WriteLine(sErrorMessage);
                Environment.Exit(iExitCode);
            }
        }        
        
        private void connect(String url, String usid, String pwd)
        {
            // The certificate policy is process-wide and is installed before the first HTTPS
            // request so that it covers the whole session.
            ServicePointManager.CertificatePolicy = new PRTG.Sensors.VMWareESXSensor.CertPolicy();
            _svcRef.type = "ServiceInstance";
            _svcRef.Value = "ServiceInstance";
            try
            {
                String httpsHost = String.Format("https://{0}/sdk", url);
                _service = new VMWare.VimService.VimService();
                _service.Url = httpsHost;
                // The cookie container holds the session cookie set by Login. Without it, later
                // calls would not be recognized as belonging to the logged-in session.
                _service.CookieContainer = new CookieContainer();
                // ServiceContent has to be fetched before Login because it supplies the session
                // manager reference that Login needs.
                _sic = _service.RetrieveServiceContent(_svcRef);
                _service.LoginCompleted += new LoginCompletedEventHandler(_service_LoginCompleted);
                _session = _service.Login(_sic.sessionManager, usid, pwd, null);
            }
            catch (Exception e)
            {
                iExitCode = 2;
                sErrorMessage = e.Message;
                PrintOutput(iExitCode);
            }
        }

        private void _service_LoginCompleted(object sender, LoginCompletedEventArgs e)
        {

        }

        #region Util Functions From VMWare

        /// <summary>
        /// Fills the static option fields from the arguments. Fewer than four arguments means help,
        /// or the character test when the first one is -t. Each argument is matched by its first
        /// three characters, or its first two if it is shorter. Unknown options show help, and
        /// user, password, server and an option switch are all required. Every failure path ends
        /// the process.
        /// </summary>
        private static void CheckCommandLineArguments(String[] str)
        {
            foreach (String x in str)
            {
                // Checks the total argument count rather than the current element, so the first
                // pass of the loop already decides, and both branches exit.
                if (str.Length < 4)
                {
                    if (str[0] == "-t")
                    {
                        PrintTest();
                        Environment.Exit(0);
                    }
                    else
                    {
                        ShowHelp();
                        Environment.Exit(1);
                    }
                }
            }
            // The default is set before parsing so that a later -a= argument replaces it.
            _alarm = "ignore";
            foreach (string cmdArg in str)
            {
                try
                {
                    casetype = cmdArg.Substring(0, 3);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // A two-character argument such as -h is too short for Substring(0, 3), so it
                    // is matched by two characters. Single-character arguments are skipped.
                    if (cmdArg.Length > 1)
                        casetype = cmdArg.Substring(0, 2);
                    else
                        continue;
                }
                try
                {
                    switch (casetype)
                    {
                        case @"-u=":
                            _user = cmdArg.Substring(3);
                            break;
                        case @"-p=":
                            _password = cmdArg.Substring(3);
                            break;
                        case @"-s=":
                            _url = cmdArg.Substring(3);
                            break;
                        case @"-a=":
                            _alarm = cmdArg.Substring(3);
                            break;
                        case @"-i=":
                            // The interval must be a whole number of seconds; text that is not a
                            // number makes Convert.ToInt32 throw.
                            _interval = Convert.ToInt32(cmdArg.Substring(3));
                            break;
                        case @"-l=":
                            _VMorHost = cmdArg.Substring(3);
                            _option = casetype;
                            break;
                        case @"-h":
                            _option = casetype;
                            break;
                        case @"-m=":
                            _option = casetype;
                            _moid = cmdArg.Substring(3);
                            break;
                        default:
                            iExitCode = 2;
                            ShowHelp();
                            Environment.Exit(iExitCode);
                            break;
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    ShowHelp();
                    Environment.Exit(1);
                }
            }
            // -s=, -u=, -p= and one of -h, -l= or -m= are all required. Leaving any of them out,
            // or giving it an empty value, shows help and exits with code 1.
            if (String.IsNullOrEmpty(_user) || String.IsNullOrEmpty(_password) || String.IsNullOrEmpty(_url) || String.IsNullOrEmpty(_option))
            {
                ShowHelp();
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Convenience wrapper around getProperties for a single property path; it returns null
        /// when the server does not return that property.
        /// </summary>
        public static Object getObjectProperty(ManagedObjectReference moRef, String propertyName)
        {
            Object[] values = getProperties(moRef, new String[] { propertyName });
            return values[0];
        }

        /// <summary>
        /// Reads the given property paths of one managed object in a single RetrieveProperties
        /// call. Values are placed in the result array at the same index as their path, so
        /// {"summary"} returns its value at index 0, and paths the server omits stay null.
        /// </summary>
        public static Object[] getProperties(ManagedObjectReference moRef, String[] properties)
        {
            Object[] vals = null;
            int n;
            int i;
            try
            {
                PropertySpec pSpec = new PropertySpec();
                pSpec.type = moRef.type;
                pSpec.pathSet = properties;
                ObjectSpec objSpec = new ObjectSpec();
                objSpec.obj = moRef;
                PropertyFilterSpec pfSpec = new PropertyFilterSpec();
                pfSpec.propSet = new PropertySpec[] { pSpec };
                pfSpec.objectSet = new ObjectSpec[] { objSpec };
                ManagedObjectReference serviceInstance = new ManagedObjectReference();
                serviceInstance.type = "ServiceInstance";
                serviceInstance.Value = "ServiceInstance";
                // Service content is fetched again here so that static callers can reach the
                // property collector without needing the instance's _sic.
                ServiceContent serviceContent = _service.RetrieveServiceContent(serviceInstance);
                ObjectContent[] ocs = _service.RetrieveProperties(serviceContent.propertyCollector, new PropertyFilterSpec[] { pfSpec });
                vals = new object[properties.Length];
                if (ocs != null)
                {
                    for (i = 0; i < ocs.Length; ++i)
                    {
                        ObjectContent oc = ocs[i];
                        DynamicProperty[] dps = oc.propSet;
                        if (dps != null)
                        {
                            for (n = 0; n < dps.Length; ++n)
                            {
                                DynamicProperty dp = dps[n];
                                for (int p = 0; p < vals.Length; ++p)
                                {
                                    if (properties[p].Equals(dp.name))
                                    {
                                        vals[p] = dp.val;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return vals;
        }

        /// <summary>
        /// Returns every object of the given type under root (or under the root folder when root is
        /// null) as object[] {ManagedObjectReference, name}. An empty list means nothing was found.
        /// </summary>
        public ArrayList GetDecendentMoRefs(ManagedObjectReference root, String type)
        {
            String[][] typeinfo = new String[][] { new String[] { type, "name" } };
            ObjectContent[] ocary = this.GetContentsRecursively(null, root, typeinfo, true);
            ArrayList refs = new ArrayList();
            if (ocary == null || ocary.Length == 0)
            {
                return refs;
            }
            ObjectContent oc = null;
            ManagedObjectReference mr = null;
            DynamicProperty[] pc = null;
            String val = null;
            for (int oci = 0; oci < ocary.Length; ++oci)
            {
                oc = ocary[oci];
                mr = oc.obj;
                pc = oc.propSet;
                // Only objects of the requested type are kept. If an object came back without
                // properties, its name stays null.
                if (type == null || (type != null && mr.type.Equals(type)))
                {
                    if (pc.Length > 0)
                    {
                        val = (String)pc[0].val;
                    }
                    refs.Add(new object[] { mr, val });
                    val = null;
                }
            }
            return refs;
        }
        /// <summary>
        /// Turns rows of {type, path, path, ...} into one PropertySpec per type, merging duplicate
        /// types and repeated paths. For example, {"VirtualMachine", "name"} gives type
        /// VirtualMachine with pathSet ["name"]. A row with no paths sets all to true, which
        /// requests every property.
        /// </summary>
        public PropertySpec[] BuildPropertySpecArray(String[][] typeinfo)
        {
            Hashtable tSpecSet = new Hashtable();
            for (int typeIndex = 0; typeIndex < typeinfo.Length; ++typeIndex)
            {
                Hashtable pSpecSet = (Hashtable)tSpecSet[typeinfo[typeIndex][0]];
                if (pSpecSet == null)
                {
                    pSpecSet = new Hashtable();
                    tSpecSet[typeinfo[typeIndex][0]] = pSpecSet;
                }
                bool firstTime = false;
                for (int pathIndex = 0; pathIndex < typeinfo[typeIndex].Length; ++pathIndex)
                {
                    String pname = typeinfo[typeIndex][pathIndex];
                    // The first element of each row is the type name, so it is skipped. Only the
                    // later elements are recorded as paths.
                    if (firstTime)
                    {
                        if (!pSpecSet.Contains(pname))
                        {
                            pSpecSet[pname] = String.Empty;
                        }
                    }
                    else
                    {
                        firstTime = true;
                    }
                }
            }
            ArrayList pSpecs = new ArrayList();
            foreach (String type in tSpecSet.Keys)
            {
                PropertySpec pSpec = new PropertySpec();
                Hashtable pathSet = (Hashtable)tSpecSet[type];
                pSpec.type = type;
                pSpec.all = (pathSet.Count == 0);
                pSpec.pathSet = new String[pathSet.Count];
                int pI = 0;
                foreach (String path in pathSet.Keys)
                {
                    pSpec.pathSet[pI++] = path;
                }
                pSpecs.Add(pSpec);
            }
            return ((PropertySpec[])pSpecs.ToArray(typeof(PropertySpec)));
        }

        /// <summary>
        /// Maps "group.name" counter keys to the channel names written to the output.
        /// translateUnits branches on the "Network" and "Disk" prefixes and ConstructXMLTree looks
        /// for "CPU usage", so renaming a channel changes units or ordering. Unknown keys return
        /// null.
        /// </summary>
        public String getPerformenceCounter(String counterType)
        {
            switch (counterType)
            {
                case "net.usage": 
                    return "Network usage";
                case "disk.usage": 
                    return "Disk usage";
                case "cpu.usage": 
                    return "CPU usage";
                case "disk.write":
                    return "Disk write";
                case "disk.read":
                    return "Disk read";
                case "mem.active":
                    return "Memory active";
                case "net.transmitted":
                    return "Network transmitted";
                case "power.power":
                    return "Power";
                case "mem.consumed":
                    return "Memory consumed";
                case "datastore.totalWriteLatency":
                    return "Datastore total WriteLatency";
                case "datastore.totalReadLatency":
                    return "Datastore total ReadLatency";
                case "net.received":
                    return "Network received";
                default:
                    return null;

            }
        }

        /// <summary>
        /// Builds the linked traversal specs that let one RetrieveProperties call walk the whole
        /// inventory from the root folder. It goes through folders, into datacenter host and VM
        /// folders, compute resource hosts and resource pools, nested pools and their VMs, and host
        /// VMs. The selectSet entries refer to other specs only by name, so each name string must
        /// match the name of a spec in the returned array.
        /// </summary>
        public SelectionSpec[] buildFullTraversal()
        {
            TraversalSpec rpToVm = new TraversalSpec();
            rpToVm.name = "rpToVm";
            rpToVm.type = "ResourcePool";
            rpToVm.path = "vm";
            rpToVm.skip = false;
            rpToVm.skipSpecified = true;
            TraversalSpec rpToRp = new TraversalSpec();
            rpToRp.name = "rpToRp";
            rpToRp.type = "ResourcePool";
            rpToRp.path = "resourcePool";
            rpToRp.skip = false;
            rpToRp.skipSpecified = true;
            rpToRp.selectSet = new SelectionSpec[] { new SelectionSpec(), new SelectionSpec() };
            rpToRp.selectSet[0].name = "rpToRp";
            rpToRp.selectSet[1].name = "rpToVm";
            TraversalSpec crToRp = new TraversalSpec();
            crToRp.name = "crToRp";
            crToRp.type = "ComputeResource";
            crToRp.path = "resourcePool";
            crToRp.skip = false;
            crToRp.skipSpecified = true;
            crToRp.selectSet = new SelectionSpec[] { new SelectionSpec(), new SelectionSpec() };
            crToRp.selectSet[0].name = "rpToRp";
            crToRp.selectSet[1].name = "rpToVm";
            TraversalSpec crToH = new TraversalSpec();
            crToH.name = "crToH";
            crToH.type = "ComputeResource";
            crToH.path = "host";
            crToH.skip = false;
            crToH.skipSpecified = true;
            TraversalSpec dcToHf = new TraversalSpec();
            dcToHf.name = "dcToHf";
            dcToHf.type = "Datacenter";
            dcToHf.path = "hostFolder";
            dcToHf.skip = false;
            dcToHf.skipSpecified = true;
            dcToHf.selectSet = new SelectionSpec[] { new SelectionSpec() };
            dcToHf.selectSet[0].name = "visitFolders";
            TraversalSpec dcToVmf = new TraversalSpec();
            dcToVmf.name = "dcToVmf";
            dcToVmf.type = "Datacenter";
            dcToVmf.path = "vmFolder";
            dcToVmf.skip = false;
            dcToVmf.skipSpecified = true;
            dcToVmf.selectSet = new SelectionSpec[] { new SelectionSpec() };
            dcToVmf.selectSet[0].name = "visitFolders";
            TraversalSpec HToVm = new TraversalSpec();
            HToVm.name = "HToVm";
            HToVm.type = "HostSystem";
            HToVm.path = "vm";
            HToVm.skip = false;
            HToVm.selectSet = new SelectionSpec[] { new SelectionSpec() };
            HToVm.selectSet[0].name = "visitFolders";
            TraversalSpec visitFolders = new TraversalSpec();
            visitFolders.name = "visitFolders";
            visitFolders.type = "Folder";
            visitFolders.path = "childEntity";
            visitFolders.skip = false;
            visitFolders.skipSpecified = true;
            visitFolders.selectSet = new SelectionSpec[] { new SelectionSpec(), new SelectionSpec(), new SelectionSpec(), new SelectionSpec(), new SelectionSpec(), new SelectionSpec(), new SelectionSpec() };
            visitFolders.selectSet[0].name = "visitFolders";
            visitFolders.selectSet[1].name = "dcToHf";
            visitFolders.selectSet[2].name = "dcToVmf";
            visitFolders.selectSet[3].name = "crToH";
            visitFolders.selectSet[4].name = "crToRp";
            visitFolders.selectSet[5].name = "HToVm";
            visitFolders.selectSet[6].name = "rpToVm";
            SelectionSpec[] sSpecArr = new SelectionSpec[] { visitFolders, dcToVmf, dcToHf, crToH, crToRp, rpToRp, HToVm, rpToVm };
            return sSpecArr;
        }

        /// <summary>
        /// Runs one property query starting at root (default: the root folder) through the given
        /// collector (default: the one in _sic). With recurse set, it follows the full traversal.
        /// It returns null without calling the server when typeinfo is null or empty.
        /// </summary>
        public ObjectContent[] GetContentsRecursively(ManagedObjectReference collector, ManagedObjectReference root, String[][] typeinfo, bool recurse)
        {
            if (typeinfo == null || typeinfo.Length == 0)
            {
                return null;
            }
            ManagedObjectReference usecoll = collector;
            if (usecoll == null)
            {
                usecoll = _sic.propertyCollector;
            }
            ManagedObjectReference useroot = root;
            if (useroot == null)
            {
                useroot = _sic.rootFolder;
            }
            SelectionSpec[] selectionSpecs = null;
            if (recurse)
            {
                selectionSpecs = buildFullTraversal();
            }
            PropertySpec[] propspecary = BuildPropertySpecArray(typeinfo);
            PropertyFilterSpec pfSpec = new PropertyFilterSpec();
            pfSpec.propSet = propspecary;
            pfSpec.objectSet = new ObjectSpec[] { new ObjectSpec() };
            pfSpec.objectSet[0].obj = useroot;
            pfSpec.objectSet[0].skip = false;
            pfSpec.objectSet[0].selectSet = selectionSpecs;
            ObjectContent[] ocs = _service.RetrieveProperties(usecoll, new PropertyFilterSpec[] { pfSpec });
            return ocs;
        }


        /// <summary>
        /// Lists all entities of the given type as result elements with the name and MOID, then
        /// exits with code 0 even if the list is empty. SecurityElement.Escape turns characters
        /// such as &amp; and &lt; in names into entities so the output stays well-formed XML.
        /// </summary>
        private void printListofVMOrHostNames(String entityType)
        {
            ManagedObjectReference target = null;
            ArrayList records = GetDecendentMoRefs(null, entityType);
            if (records != null && records.Count > 0)
            {
                for (int i = 0; i < records.Count; i++)
                {
                    target = (ManagedObjectReference)((object[])records[i])[0];
                    string name = (string)((object[])records[i])[1];
                    if (target != null)
                    {
                        sXmlInput = sXmlInput +
                                    "<result>" + Environment.NewLine +
                                    "<name>" + System.Security.SecurityElement.Escape(name) + "</name>" + Environment.NewLine +
                                    "<id>" + target.Value + "</id>" + Environment.NewLine +
                                    "</result>" + Environment.NewLine;
                    }
                }
            }
            iExitCode = 0;
            PrintOutput(iExitCode);
        }

        #endregion
        
        #region LogFile

        /// <summary>
        /// When debug is on, appends a timestamped line to a log file next to the executable. The
        /// file name is built from the requested MOID and the start time's hour, minute and second,
        /// for example Logfile_vm1_14_5_9.log, so one run writes to a single file. The file is
        /// opened and closed on every call.
        /// </summary>
        public void LogMessageToFile(String msg)
        {
            if (debug)
            {
                System.IO.StreamWriter sw = System.IO.File.AppendText(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Logfile_" + _moid + "_" + string.Format("{0}_{1}_{2}", startTime.Hour, startTime.Minute, startTime.Second) + ".log"));
                try
                {
                    string logLine = String.Format("{0:G}: {1}.", DateTime.Now, msg);
                    sw.WriteLine(logLine);
                }
                finally
                {
                    sw.Close();
                }
            }
        }

        #endregion
    }
}
