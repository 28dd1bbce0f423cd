using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace VMwarevCenter5xSensor.Tests
{
    /// <summary>
    /// The built stand-in server (stubs/EsxiStandIn) on an inventory file, on a free port of 127.0.0.1.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);
        public readonly int Port;
        private readonly Process process;

        public StandIn() : this(Path.Combine(Root, "stubs", "inventory.json"))
        {
        }

        internal StandIn(string inventory)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string standIn = Path.Combine(Root, "stubs", "EsxiStandIn", "bin", "Debug", "net10.0", "EsxiStandIn.dll");
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(standIn);
            start.ArgumentList.Add(Port.ToString());
            start.ArgumentList.Add(inventory);
            process = Process.Start(start);
            process.BeginOutputReadLine();
            DateTime until = DateTime.Now.AddSeconds(60);
            while (true)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Dispose();
                    return;
                }
                catch (SocketException) when (DateTime.Now < until && !process.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }

        private static string FindRoot(string folder)
        {
            return File.Exists(Path.Combine(folder, "VMwarevCenter5xSensor.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar)));
        }

        public void Dispose()
        {
            // Kill(true) also ends the processes started under the dotnet host, and waiting for
            // exit ensures the process has ended before the next fixture starts its own server.
            process.Kill(true);
            process.WaitForExit();
        }
    }

    /// <summary>
    /// xUnit creates one StandIn for all tests of this class and disposes it after the last one, so
    /// every test here talks to the same server process.
    /// </summary>
    public class SensorTests : IClassFixture<StandIn>
    {
        private readonly StandIn standIn;

        public SensorTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Runs the built sensor under Mono with the arguments; returns its exit code and what it printed.
        /// </summary>
        private static (int, string) Run(params string[] args)
        {
            // UTF-8 decoding is set so the character test compares umlauts and signs exactly as
            // the sensor writes them.
            ProcessStartInfo start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            start.ArgumentList.Add(Path.Combine(StandIn.Root, "src", "bin", "Debug", "net48", "VMwarevCenter5xSensor.exe"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(start))
            {
                // The output is read to the end before waiting, because waiting first could block
                // forever once the sensor fills the pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        private static (int, string) RunOn(StandIn server, params string[] args)
        {
            // Server, user and password come first, and the test's own arguments are copied after
            // them. The password matches the default inventory.
            string[] all = new string[args.Length + 3];
            all[0] = "-s=127.0.0.1:" + server.Port;
            all[1] = "-u=root";
            all[2] = "-p=vmware-5x";
            args.CopyTo(all, 3);
            return Run(all);
        }

        /// <summary>
        /// The first result's channel, unit, float and value.
        /// </summary>
        private static string Channel(string output, string channel)
        {
            // The lazy group captures everything between the channel's closing tag and </result>,
            // leaving out an optional warning element. Singleline lets the dot cross line breaks.
            // The channel name is inserted into the pattern as it is, so regex characters in a
            // name would act as pattern syntax. Only the first match is used.
            Match match = Regex.Match(output, "<channel>" + channel + "</channel>\\s*(.*?)\\s*(<warning>1</warning>\\s*)?</result>", RegexOptions.Singleline);
            Assert.True(match.Success, channel + " missing in: " + output);
            // Collapses each run of whitespace to one space, so
            // "<unit>CPU</unit>\n<float>1</float>" becomes "<unit>CPU</unit> <float>1</float>",
            // whatever the sensor's line endings.
            return Regex.Replace(match.Groups[1].Value, "\\s+", " ");
        }

        /// <summary>
        /// The pattern of the error document with exit code 2 and the text.
        /// </summary>
        private static string ErrorDocument(string text)
        {
            // The text is a regex fragment, and the anchors require the whole output to be this
            // one error document.
            return "^<prtg>\\s*<error>2</error>\\s*<text>" + text + "</text>\\s*</prtg>\\s*$";
        }

        [Fact]
        public void Usage_help_names_the_program_and_exits_1()
        {
            // Two cases: no arguments at all, and a server with a listing option but no user or
            // password. Each must print the usage help and exit 1.
            foreach (string[] args in new string[][] { new string[0], new string[] { "-s=127.0.0.1", "-l=vm" } })
            {
                (int code, string output) = Run(args);
                Assert.Equal(1, code);
                Assert.StartsWith("VMwarevCenter5xSensor 1.0.0 - ", output);
                Assert.Contains("Usage:", output);
                Assert.Contains("-m=      MOID of the virtual machine/Host", output);
            }
        }

        [Fact]
        public void Character_test_prints_umlauts_and_signs_and_exits_1()
        {
            (int code, string output) = Run("-t");
            Assert.Equal(1, code);
            Assert.Contains("Ae      Ä", output);
            Assert.Contains("ue      ü", output);
            Assert.Contains("ss      ß", output);
            Assert.Contains("at      @", output);
            Assert.Contains("eur      €", output);
        }

        [Fact]
        public void Listing_prints_each_vm_or_host_with_its_moid()
        {
            (int code, string output) = RunOn(standIn, "-l=vm");
            Assert.Equal(0, code);
            // The VMs must appear in this order with ids 1, 2 and 3, and nothing but the OK text
            // may follow them.
            Assert.Matches("^<prtg>\\s*<result>\\s*<name>web-01</name>\\s*<id>1</id>\\s*</result>\\s*<result>\\s*<name>db-01</name>\\s*<id>2</id>\\s*</result>\\s*"
                + "<result>\\s*<name>backup-01</name>\\s*<id>3</id>\\s*</result>\\s*<text>OK</text>\\s*</prtg>\\s*$", output);
            (code, output) = RunOn(standIn, "-l=host");
            Assert.Equal(0, code);
            Assert.Matches("^<prtg>\\s*<result>\\s*<name>esxi-01</name>\\s*<id>ha-host</id>\\s*</result>\\s*<text>OK</text>\\s*</prtg>\\s*$", output);
        }

        [Fact]
        public void Refused_login_and_unreachable_server_print_the_error_document_and_exit_2()
        {
            (int code, string output) = Run("-s=127.0.0.1:" + standIn.Port, "-u=root", "-p=wrong", "-l=vm");
            Assert.Equal(2, code);
            Assert.Matches(ErrorDocument("Cannot complete login due to an incorrect user name or password."), output);

            // A free port is taken and released again as in StandIn, so nothing listens there and
            // the sensor's connection is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int unused = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            (code, output) = Run("-s=127.0.0.1:" + unused, "-u=root", "-p=vmware-5x", "-l=vm");
            Assert.Equal(2, code);
            Assert.Matches(ErrorDocument("[^<]*Connection refused[^<]*"), output);
        }

        [Fact]
        public void Host_statistics_print_the_cpu_usage_first_then_every_channel()
        {
            (int code, string output) = RunOn(standIn, "-h");
            Assert.Equal(0, code);
            // Carriage returns are removed so the check holds whichever line ending the sensor
            // writes.
            Assert.StartsWith("<prtg>\n<result>\n<channel>CPU usage</channel>", output.Replace("\r", ""));
            // 1800 MHz used of 4 cores at 2400 MHz
            Assert.Equal("<unit>CPU</unit> <float>1</float> <value>18.75</value>", Channel(output, "CPU usage"));
            Assert.Equal("<unit>BytesMemory</unit> <VolumeSize>KiloByte</VolumeSize> <float>0</float> <value>6442450944</value>", Channel(output, "Memory consumed"));
            Assert.Equal("<unit>SpeedNet</unit> <VolumeSize>KiloByte</VolumeSize> <float>0</float> <value>358400</value>", Channel(output, "Network usage"));
            Assert.Equal("<unit>SpeedDisk</unit> <VolumeSize>MegaByte</VolumeSize> <float>0</float> <value>1228800</value>", Channel(output, "Disk read"));
            Assert.Equal("<unit>TimeResponse</unit> <float>0</float> <value>5</value>", Channel(output, "Datastore total WriteLatency"));
            Assert.Equal("<unit>Custom</unit> <CustomUnit>watt</CustomUnit> <float>0</float> <value>180</value>", Channel(output, "Power"));
            // A host gives twelve channels in all, Power among them.
            Assert.Equal(12, Regex.Matches(output, "<result>").Count);
            Assert.EndsWith("<text>OK</text>\n</prtg>\n", output.Replace("\r", ""));
        }

        [Fact]
        public void Statistics_of_a_moid_compute_the_cpu_usage_of_that_vm_or_host()
        {
            (int code, string output) = RunOn(standIn, "-m=1");
            Assert.Equal(0, code);
            // 600 MHz used of the VM's maxCpuUsage 4800 MHz
            Assert.Equal("<unit>CPU</unit> <float>1</float> <value>12.5</value>", Channel(output, "CPU usage"));
            Assert.Equal("<unit>BytesMemory</unit> <VolumeSize>KiloByte</VolumeSize> <float>0</float> <value>536870912</value>", Channel(output, "Memory active"));
            Assert.DoesNotContain("Power", output);
            // The VM gives one channel fewer than the host, the missing one being Power.
            Assert.Equal(11, Regex.Matches(output, "<result>").Count);

            // no maxCpuUsage: 1080 MHz used of 3 CPUs at the host's 2400 MHz
            (code, output) = RunOn(standIn, "-m=2");
            Assert.Equal(0, code);
            // 1080 / (3 × 2400) = 0.15, printed as 15.
            Assert.Equal("<unit>CPU</unit> <float>1</float> <value>15</value>", Channel(output, "CPU usage"));

            (code, output) = RunOn(standIn, "-m=ha-host");
            Assert.Equal(0, code);
            // The host's moid gives the same CPU figure as -h: 1800 / (4 × 2400) = 0.1875, printed
            // as 18.75.
            Assert.Equal("<unit>CPU</unit> <float>1</float> <value>18.75</value>", Channel(output, "CPU usage"));
            Assert.Equal("<unit>Custom</unit> <CustomUnit>watt</CustomUnit> <float>0</float> <value>180</value>", Channel(output, "Power"));
        }

        [Fact]
        public void Powered_off_vm_follows_the_alarm_handling()
        {
            (int code, string output) = RunOn(standIn, "-m=3", "-a=ignore");
            Assert.Equal(0, code);
            Assert.Equal("<unit>CPU</unit> <float>1</float> <value>0</value>", Channel(output, "CPU usage"));
            Assert.Equal(8, Regex.Matches(output, "<value>0</value>").Count);
            Assert.DoesNotContain("<warning>", output);
            Assert.Contains("<text>OK</text>", output);

            (code, output) = RunOn(standIn, "-m=3", "-a=warn");
            // Warn keeps the zero values but adds a warning to each result and exits 1.
            Assert.Equal(1, code);
            Assert.Contains("<value>0</value>\n<warning>1</warning>\n</result>", output.Replace("\r", ""));
            Assert.Equal(8, Regex.Matches(output, "<value>0</value>").Count);

            (code, output) = RunOn(standIn, "-m=3", "-a=error");
            // Error replaces the channels with the error document and exits 2.
            Assert.Equal(2, code);
            Assert.Matches(ErrorDocument("The Virtual Machine is powered Off...!"), output);

            // a running VM's channels carry no warning
            (code, output) = RunOn(standIn, "-m=1", "-a=warn");
            Assert.Equal(0, code);
            Assert.DoesNotContain("<warning>", output);
        }

        [Fact]
        public void Missing_or_unknown_moid_and_host_statistics_of_a_vcenter_print_errors_and_exit_2()
        {
            (int code, string output) = RunOn(standIn, "-m=");
            Assert.Equal(2, code);
            Assert.Matches(ErrorDocument("MOID should not be empty"), output);

            (code, output) = RunOn(standIn, "-m=vm-99");
            Assert.Equal(2, code);
            Assert.Matches(ErrorDocument("No machine found with the given MOID: vm-99"), output);

            string inventory = Path.GetTempFileName();
            File.WriteAllText(inventory, File.ReadAllText(Path.Combine(StandIn.Root, "stubs", "inventory.json")).Replace("VMware ESXi 5.5.0", "VMware vCenter Server 5.5.0"));
            // Disposing stops the second server before the file is deleted and before the
            // assertions run.
            using (StandIn vCenter = new StandIn(inventory))
            {
                (code, output) = RunOn(vCenter, "-h");
            }
            File.Delete(inventory);
            Assert.Equal(2, code);
            Assert.Matches(ErrorDocument("This command line works for ESX or ESXi server, [^<]*"), output);
        }
    }
}
