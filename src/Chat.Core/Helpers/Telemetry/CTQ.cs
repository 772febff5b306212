using System.Collections.Generic;
using System.Diagnostics;
using Chat.Core.Interfaces;
using Cirrious.CrossCore;

namespace Chat.Core.Helpers.Telemetry
{
    /// <summary>
    /// Times the scenarios that are critical to quality (CTQ): the whole scenario, the partials
    /// timed inside it and the stages it passes. Each time goes to the log and, as a metric in
    /// seconds, to the device's tracking.
    /// </summary>
    public static class CTQ
    {
        public enum Scenarios
        {
            ColdStart,
        }

        public enum Partials
        {
            TimeBetweenJoinConfAndIsDev,
        }

        static readonly Dictionary<Scenarios, CTQContext> Running = new Dictionary<Scenarios, CTQContext>();

        /// <summary>Starts timing the scenario; with restart, a run already going starts over.</summary>
        public static CTQContext Start(Scenarios scenario, bool restart)
        {
            lock (Running)
            {
                if (restart || !Running.TryGetValue(scenario, out var context))
                    Running[scenario] = context = new CTQContext(scenario.ToString());
                return context;
            }
        }

        /// <summary>Ends the scenario's run, if one is going.</summary>
        public static void End(Scenarios scenario)
        {
            CTQContext context;
            lock (Running)
            {
                if (!Running.Remove(scenario, out context))
                    return;
            }
            context.Report(context.Name, context.Elapsed.Elapsed.TotalSeconds);
        }
    }

    public class CTQContext
    {
        readonly Dictionary<CTQ.Partials, Stopwatch> _partials = new Dictionary<CTQ.Partials, Stopwatch>();

        public CTQContext(string name)
        {
            Name = name;
            Elapsed = Stopwatch.StartNew();
        }

        public string Name { get; }
        internal Stopwatch Elapsed { get; }

        public void AddCTQPartial(CTQ.Partials partial)
        {
            lock (_partials)
                _partials[partial] = Stopwatch.StartNew();
        }

        public void EndCTQPartial(CTQ.Partials partial)
        {
            Stopwatch watch;
            lock (_partials)
            {
                if (!_partials.Remove(partial, out watch))
                    return;
            }
            Report(Name + "." + partial, watch.Elapsed.TotalSeconds);
        }

        public void AddCTQStage(string stage, string tag)
        {
            Mvx.TaggedTrace("[CTQ]", "{0}: stage '{1}' ({2}) at {3:0.000} s", Name, stage, tag, Elapsed.Elapsed.TotalSeconds);
        }

        internal void Report(string metric, double seconds)
        {
            Mvx.TaggedTrace("[CTQ]", "{0}: {1:0.000} s", metric, seconds);
            IDeviceService device;
            if (Mvx.TryResolve(out device))
                device.Track(metric, seconds);
        }
    }
}
