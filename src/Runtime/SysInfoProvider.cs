/*
 * Collects a one-time hardware and operating-system snapshot on Windows and hands out copies of
 * it. The constructor starts a background task that runs five gatherers in parallel, four querying
 * WMI and one reading Screen.AllScreens. It waits for all of them and stores the combined
 * SysInfoDetails in a field. A manual-reset handle is signalled once that work ends, whether it
 * succeeded or failed. GetSysInfoAsync blocks on that handle before copying the stored snapshot,
 * so callers may ask at any time after construction and simply wait for collection to finish.
 */
namespace Solrarel.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Solrarel.Diagnostics;
    using Solrarel.Net.RestApi;

    public class SysInfoProvider : ISysInfoProvider
    {
        /// <summary>
        /// Unsignalled until the constructor's background task finishes; manual reset keeps it
        /// signalled, so every later GetSysInfoAsync call passes straight through.
        /// </summary>
        EventWaitHandle ready;

        /// <summary>
        /// Written once by the background task; stays null if any gatherer threw, in which case
        /// GetSysInfoAsync returns null.
        /// </summary>
        SysInfoDetails sysInfo = null;

        public SysInfoProvider()
        {
            ready = new EventWaitHandle(false, EventResetMode.ManualReset);

            // Collection runs on the thread pool, so construction returns immediately instead of
            // waiting for the WMI queries.
            Task.Run(() =>
            {
                try
                {
                    // Each gatherer starts its own pool task when called, so the five queries run
                    // concurrently rather than one after another.
                    var taskOS = GetOSInfoAsync();
                    var taskCpu = GetCpuInfoAsync();
                    var taskGpu = GetGpuInfoAsync();
                    var taskMemory = GetMemoryInfoAsync();
                    var taskDisplays = GetDisplayInfoAsync();

                    // Task.WaitAll throws an AggregateException if any gatherer faulted, which
                    // skips the assignment below and leaves sysInfo null.
                    Task.WaitAll(taskOS, taskCpu, taskGpu, taskMemory, taskDisplays);
                    
                    // Date is stamped here with the collection time, but GetSysInfoAsync
                    // overwrites it on every copy it hands out.
                    sysInfo = new SysInfoDetails
                    {
                        Date = DateTime.UtcNow.ToAWSString(),
                        OS = taskOS.Result,
                        Cpu = taskCpu.Result,
                        Gpu = taskGpu.Result,
                        Memory = taskMemory.Result,
                        Displays = taskDisplays.Result
                    };
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                // Set outside the try so that waiters in GetSysInfoAsync are released on both the
                // success and the failure path.
                this.ready.Set();
            });
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Reads only the first Win32_Processor row, so later processor rows are ignored; null is
        /// returned when the query yields no rows.
        /// </summary>
        private async Task<SysCpuInfoDetails> GetCpuInfoAsync()
        {
            return await Task.Run(() =>
            {
                // Query WMI for CPU information
                using (var searcher = new ManagementObjectSearcher("SELECT Name, NumberOfCores, NumberOfLogicalProcessors, CurrentClockSpeed, MaxClockSpeed FROM Win32_Processor"))
                {
                    // Both the result collection and each row are disposed, and returning from
                    // inside the loop still runs those disposals.
                    using (var results = searcher.Get())
                    foreach (var queryObject in results)
                    using (queryObject)
                    {
                        SysCpuInfoDetails cpuInfo = new SysCpuInfoDetails
                        {
                            Name = queryObject.Properties["Name"].Value?.ToString(),
                        };

                        // Each numeric property is turned into text and passed to TryParse, so a
                        // null or non-numeric value leaves that field at its default instead of
                        // throwing.
                        if (int.TryParse(queryObject.Properties["NumberOfCores"].Value?.ToString(), out var numberOfCores))
                            cpuInfo.NumberOfCores = numberOfCores;
                        if (int.TryParse(queryObject.Properties["NumberOfLogicalProcessors"].Value?.ToString(), out var numberOfLogicalProcessors))
                            cpuInfo.NumberOfLogicalProcessors = numberOfLogicalProcessors;
                        // MaxClockSpeed wins when it parses and CurrentClockSpeed is only a
                        // fallback; for example, Max null and Current 3400 gives ClockSpeed 3400.
                        if (int.TryParse(queryObject.Properties["MaxClockSpeed"].Value?.ToString(), out var maxClockSpeed))
                            cpuInfo.ClockSpeed = maxClockSpeed;
                        else if (int.TryParse(queryObject.Properties["CurrentClockSpeed"].Value?.ToString(), out var currentClockSpeed))
                            cpuInfo.ClockSpeed = currentClockSpeed;

                        return cpuInfo;
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Follows the CPU query's pattern: the first Win32_OperatingSystem row supplies Caption as
        /// Name and Version, and null is returned when there is no row.
        /// </summary>
        private async Task<SysOSDetails> GetOSInfoAsync()
        {
            return await Task.Run(() =>
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem"))
                {
                    using (var results = searcher.Get())
                    foreach (var queryObject in results)
                    using (queryObject)
                    {
                        return new SysOSDetails
                        {
                            Name = queryObject.Properties["Caption"].Value?.ToString(),
                            Version = queryObject.Properties["Version"].Value?.ToString()
                        };
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Gets memory information for all physical memory modules in the system,
        /// including capacity, speed, and bit width.
        /// </summary>
        /// <returns>An array of <see cref="SysMemoryDetails"/> for each physical memory module.</returns>
        private async Task<SysMemoryDetails[]> GetMemoryInfoAsync()
        {
            return await Task.Run(() =>
            {
                // One entry per Win32_PhysicalMemory row, so the result is an empty array, not
                // null, when no modules are reported.
                var memoryModules = new List<SysMemoryDetails>();
                // Query WMI for physical memory information.
                using (var searcher = new ManagementObjectSearcher("SELECT Capacity, Speed, DataWidth FROM Win32_PhysicalMemory"))
                {
                    using (var results = searcher.Get())
                    foreach (var mem in results)
                    using (mem)
                    {
                        var details = new SysMemoryDetails();

                        // The Capacity property is in bytes.
                        if (long.TryParse(mem.Properties["Capacity"].Value?.ToString(), out var capacity))
                            details.CapacityBytes = capacity;

                        // The Speed property is in MHz.
                        if (int.TryParse(mem.Properties["Speed"].Value?.ToString(), out var speed))
                            details.Speed = speed;

                        // DataWidth property indicates the width of the memory module in bits.
                        if (int.TryParse(mem.Properties["DataWidth"].Value?.ToString(), out var width))
                            details.WidthBits = width;

                        // A module is added even if every property failed to parse, leaving its
                        // fields at their defaults.
                        memoryModules.Add(details);
                    }
                }
                return memoryModules.ToArray();
            });
        }

        /// <summary>
        /// Gets GPU information including name, memory size, and driver version for each display adapter.
        /// </summary>
        /// <returns>An array of <see cref="SysGpuInfoDetails"/> for each GPU found.</returns>
        private async Task<SysGpuInfoDetails[]> GetGpuInfoAsync()
        {
            return await Task.Run(() =>
            {
                // Keeps one entry per video controller and yields an empty array when none are
                // reported.
                var gpus = new List<SysGpuInfoDetails>();
                using (var searcher = new ManagementObjectSearcher("SELECT Description, AdapterRam, DriverVersion FROM Win32_VideoController"))
                {
                    using (var results = searcher.Get())
                    foreach (var video in results)
                    using (video)
                    {
                        var gpuDetails = new SysGpuInfoDetails();

                        // Description contains the name of the GPU.
                        gpuDetails.Name = video.Properties["Description"].Value?.ToString();

                        // AdapterRam is given in bytes.
                        if (long.TryParse(video.Properties["AdapterRam"].Value?.ToString(), out var ram))
                            gpuDetails.MemoryBytes = ram;

                        // DriverVersion property holds the GPU driver version.
                        gpuDetails.DriverVersion = video.Properties["DriverVersion"].Value?.ToString();

                        // Adapters are added even when AdapterRam is missing or unparsable, with
                        // MemoryBytes left at its default.
                        gpus.Add(gpuDetails);
                    }
                }
                return gpus.ToArray();
            });
        }

        /// <summary>
        /// Gets information about connected displays including display name and resolutions.
        /// </summary>
        /// <returns>An array of <see cref="SysDisplayDetails"/> for each display detected by the system.</returns>
        private async Task<SysDisplayDetails[]> GetDisplayInfoAsync()
        {
            // Screen.AllScreens does not use WMI, but the call still runs on a pool task so it
            // fits the same Task.WaitAll in the constructor.
            return await Task.Run(() =>
            {
                var displays = new List<SysDisplayDetails>();
                // Iterate over all displays returned by the System.Windows.Forms.Screen class.
                foreach (var screen in Screen.AllScreens)
                {
                    var display = new SysDisplayDetails();
                    // Use the device name as the display's name.
                    display.Name = screen.DeviceName;
                    // Set horizontal and vertical resolutions from the screen bounds.
                    display.HorizontalResolution = screen.Bounds.Width;
                    // Bounds is the full screen rectangle, so these are the screen's pixel
                    // dimensions, not its working area.
                    display.VerticalResolution = screen.Bounds.Height;

                    displays.Add(display);
                }
                return displays.ToArray();
            });
        }

        public async Task<SysInfoDetails> GetSysInfoAsync()
        {
            // WaitOne blocks a pool thread rather than the caller, so awaiting this does not stall
            // the calling thread while collection is still running.
            return await Task.Run(() =>
            {
                ready.WaitOne();

                // The stored snapshot is copied through Clone; when collection failed, the
                // null-conditional skips Clone and the method returns null.
                var sysInfo = this.sysInfo?.Clone();

                if (sysInfo != null)
                {
                    // Date therefore reflects when the snapshot was requested, not when the
                    // hardware was queried.
                    sysInfo.Date = DateTime.UtcNow.ToAWSString();
                }

                return sysInfo;
            });
        }
    }
}
