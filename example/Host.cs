/*
 * Builds one plug-in machine from command-line style arguments and drives it with text commands.
 * The constructor finds the machine type by its friendly-name attribute and reads the crib number.
 * It applies NAME=VALUE settings and stores a STATION record for each bin argument. It then points
 * the global machine manager's station and bin providers at this host before it creates, registers
 * and initializes the machine. Run dispatches a line's first word to the machine's interfaces or,
 * for stock and receive, to public methods found by reflection through Call, and it turns every
 * result or exception into text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Text;
using Csla.WORMapper;
using ValviVik.ATR.ApplicationInfo;
using ValviVik.ATR.BOL;
using ValviVik.ATR.Controls.Interfaces;
using ValviVik.ATR.Data;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.Hardware.MachineSpecificBL;
using ValviVik.ATR.MachineManagement.Hardware;

namespace ModuLockHost
{
    /// <summary>
    /// Does the crib host program's part for one machine of the plug-in: finds it by its friendly name,
    /// joins it to the machine manager with the crib's bins, station and settings, and runs commands on it.
    /// </summary>
    public class Host : IDisposable
    {
        private readonly IMachine _machine;
        private readonly int _crib;
        /// <summary>
        /// Bin names in argument order, served by the manager's bin provider and copied for each
        /// receive command.
        /// </summary>
        private readonly List<string> _bins = new List<string>();

        /// <param name="args">MACHINE CRIB [NAME=VALUE]... [BIN[:DEFAULTQTY[:BINQTY[:CAPACITY]]]]...</param>
        public Host(params string[] args)
        {
            // Only the plug-in's assembly is searched, and inherit is false, so only attributes
            // declared on the type itself count; if several types carry the name, the first one
            // GetTypes yields is used.
            var type = typeof(ModuLockHardware.ModuLockMachine).Assembly.GetTypes().FirstOrDefault(t => typeof(IMachine).IsAssignableFrom(t)
                && t.GetCustomAttributes(typeof(FriendlyNameAttribute), false).Cast<FriendlyNameAttribute>().Any(a => a.Name == args[0]));
            if (type == null) throw new ArgumentException("No machine named " + args[0]);

            _crib = int.Parse(args[1]);
            // Stays 1 unless a Station=N argument appears; that argument is never written to the
            // settings.
            var station = 1;
            var settings = ModuLockHardware.Properties.Settings.Default.GetCribSettings(_crib, type);
            foreach (var arg in args.Skip(2))
            {
                // Splitting at the first '=' only keeps any later '=' in the value: "A=b=c" gives
                // name A and value "b=c".
                var setting = arg.Split(new[] { '=' }, 2);
                // Any NAME=VALUE other than Station is converted with Convert.ChangeType to the
                // type of the setting with that name before it is stored.
                if (setting.Length == 2 && setting[0] == "Station") station = int.Parse(setting[1]);
                else if (setting.Length == 2) settings[setting[0]] = Convert.ChangeType(setting[1], settings.Properties[setting[0]].PropertyType);
                else
                {
                    // An argument with no '=' is a bin: "44-5-2G3:2:4" gives bin 44-5-2G3 with
                    // default quantity 2, bin quantity 4 and no capacity, while a bare "44-20"
                    // gets default 1 and null quantity and capacity.
                    var parts = arg.Split(':');
                    _bins.Add(parts[0]);
                    WORMapperBusinessBase<STATION>.Put(parts[0], new STATION { CribBin = parts[0], EffectiveDefaultQty = parts.Length > 1 ? int.Parse(parts[1]) : 1, BinQuantity = Part(parts, 2), BinCapacity = Part(parts, 3) });
                }
            }

            // Both lambdas ignore the crib they are given and answer with this host's station and
            // with the _bins list itself, not a copy. They are set before the machine is created,
            // so anything the machine asks from Initialize on gets them.
            MachineManager.GlobalManager.StationNumberProvider = crib => station;
            MachineManager.GlobalManager.CribBinProvider = crib => _bins;
            _machine = (IMachine)Activator.CreateInstance(type);
            // as gives null for a machine that does not implement IIssue, and that null is what
            // gets registered.
            MachineManager.GlobalManager.Register(_crib, _machine as IIssue);
            _machine.Crib = _crib;
            _machine.Initialize();
        }

        /// <summary>
        /// Reads the optional number at index, or gives null when the argument has fewer parts; an
        /// empty part, as at index 2 of "5-1:2::7", makes int.Parse throw.
        /// </summary>
        private static int? Part(string[] parts, int index)
        {
            return parts.Length > index ? int.Parse(parts[index]) : (int?)null;
        }

        /// <summary>Runs one command line and returns what it printed; an error is returned as text.</summary>
        public string Run(string line)
        {
            // Runs of spaces count as one separator; a blank line returns an empty string without
            // touching the machine.
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return string.Empty;
            try
            {
                // Every exception, including a failed interface cast, a missing word or a
                // non-numeric quantity, lands in the catch below and comes back as text, so one
                // bad line does not end the caller's loop.
                switch (words[0])
                {
                    case "issue":
                        var issued = ((IIssue)_machine).Issue(words[1], int.Parse(words[2]), int.Parse(words[3]));
                        // The delegate runs only for machines marked ITakeAfterIssue and only once
                        // one has been set, and it runs whatever Issue returned.
                        if (_machine is ITakeAfterIssue && ATRLiteManager.Global.TakeAfterIssue != null) ATRLiteManager.Global.TakeAfterIssue(words[1]);
                        return issued.ToString();
                    case "return": return ((IReturn)_machine).Return(words[1], int.Parse(words[2])).ToString();
                    case "adjust": return ((IAdjust)_machine).Adjust(words[1], int.Parse(words[2])).ToString();
                    case "chooses": return ((IIssue)_machine).UserChoosesIssueQuantity(words[1]).ToString();
                    // open, openall, count and reset act on the machine's hardware interface, not
                    // the machine, each cast to the interface it needs.
                    case "open": return ((IOpenable)_machine.HardwareInterface).Open(words[1]).ToString();
                    case "openall": return ((IOpenable)_machine.HardwareInterface).OpenAll().ToString();
                    case "count": return ((IOpenable)_machine.HardwareInterface).NumberOfOpenables.ToString();
                    case "reset": return ((IResetController)_machine.HardwareInterface).ResetControllerBoard().ToString();
                    case "stock":
                        // Each word after the first is BIN=QTY: "stock 48-20=3 48-1=2" gives
                        // {48-20: 3, 48-1: 2}; a repeated bin makes ToDictionary throw.
                        var request = words.Skip(1).Select(w => w.Split('=')).ToDictionary(w => w[0], w => int.Parse(w[1]));
                        var stocked = (Dictionary<string, int>)Call("Stock", request);
                        return "stocked " + string.Join(" ", stocked.Select(s => s.Key + "=" + s.Value));
                    case "receive":
                        var received = new List<string>();
                        var reporter = new ReceiveReporter((bin, successful) => received.Add(bin + "=" + successful));
                        // GetEvent gives null when the machine type has no public Received event;
                        // the next line then throws, and the error comes back as text.
                        var report = _machine.GetType().GetEvent("Received");
                        report.AddEventHandler(_machine, reporter);
                        // Receive gets a copy, so changes it makes to its list leave _bins as it
                        // is. The handler is removed afterwards so later receives do not call this
                        // reporter.
                        Call("Receive", new List<string>(_bins), ReceiveModes.Standard);
                        report.RemoveEventHandler(_machine, reporter);
                        return "received " + string.Join(" ", received);
                    case "settings": return Settings();
                    default: return "unknown command: " + words[0];
                }
            }
            catch (Exception ex)
            {
                // Invoking through reflection wraps the method's own exception in
                // TargetInvocationException, so its inner message is shown instead, one level
                // deep.
                return "error: " + (ex is TargetInvocationException ? ex.InnerException : ex).Message;
            }
        }

        /// <summary>
        /// Looks the method up by name among the runtime type's public methods; an overloaded name
        /// makes GetMethod throw AmbiguousMatchException.
        /// </summary>
        private object Call(string method, params object[] args)
        {
            var call = _machine.GetType().GetMethod(method);
            if (call == null) throw new NotSupportedException(_machine.GetType().Name + " has no " + method);
            return call.Invoke(_machine, args);
        }

        /// <summary>What the host's settings screen shows for the crib: each browsable setting, then the crib type.</summary>
        private string Settings()
        {
            // Fetched again rather than kept from the constructor. The object must also implement
            // ISettingsHelper and IProvideSettingsChoices, or the casts throw.
            var settings = ModuLockHardware.Properties.Settings.Default.GetCribSettings(_crib, _machine.GetType());
            var helper = (ISettingsHelper)settings;
            var text = new StringBuilder();
            // Only browsable settings are listed, sorted by name with the default string comparer.
            foreach (var name in settings.Properties.Cast<SettingsProperty>().Select(p => p.Name).Where(helper.IsBrowsable).OrderBy(n => n))
            {
                var choices = ((IProvideSettingsChoices)settings).GetChoices(name);
                // Each line reads "Name = value [category]", plus " read-only" when the setting is
                // read-only and " choices: a, b" when GetChoices gives a list.
                text.AppendFormat("{0} = {1} [{2}]{3}{4}", name, settings[name], helper.GetCategory(name), helper.IsReadOnly(name) ? " read-only" : "",
                    choices == null ? "" : " choices: " + string.Join(", ", choices.Select(c => c.ValueDisplay))).AppendLine();
            }
            // A null crib type leaves nothing after "CribType = ".
            return text.Append("CribType = " + helper.GetCribType()).ToString();
        }

        public void Dispose()
        {
            _machine.Dispose();
        }
    }
}
