// Stand-in for Quantum Console (QFSW.QC).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace QFSW.QC
{
    [AttributeUsage(AttributeTargets.Method)]
    public partial class CommandAttribute : Attribute
    {
        public string Alias { get; }

        public CommandAttribute(string alias = null) { Alias = alias; }
    }

    public static partial class QuantumConsole
    {
        // Runs a typed line such as "AdvanceExpedition 50" and returns the command's reply.
        public static string InvokeCommand(string line)
        {
            // Plain space split: a quoted argument breaks apart, unlike Quantum Console, which
            // keeps quoted strings whole.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            MethodInfo method = Commands().FirstOrDefault(m => Name(m) == words[0] && Fits(m, words.Length - 1))
                ?? throw new InvalidOperationException("No command " + words[0] + " taking " + (words.Length - 1) + " arguments.");
            ParameterInfo[] parameters = method.GetParameters();
            object[] arguments = parameters.Select((p, i) => i + 1 < words.Length ? Convert(words[i + 1], p.ParameterType) : p.DefaultValue).ToArray();
            return method.Invoke(null, arguments)?.ToString();
        }

        private static string Name(MethodInfo method) => method.GetCustomAttribute<CommandAttribute>().Alias ?? method.Name;

        private static bool Fits(MethodInfo method, int count) =>
            count <= method.GetParameters().Length && method.GetParameters().Skip(count).All(p => p.HasDefaultValue);

        private static object Convert(string word, Type type) =>
            type.IsEnum ? Enum.Parse(type, word, true) : System.Convert.ChangeType(word, type, CultureInfo.InvariantCulture);

        // Static [Command] methods in the loaded assemblies that reference this one.
        private static MethodInfo[] Commands()
        {
            // Static methods only, whereas Quantum Console also runs instance [Command] methods on
            // scene MonoBehaviours.
            string self = typeof(CommandAttribute).Assembly.GetName().Name;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a == typeof(CommandAttribute).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == self)))
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(CommandAttribute)))
                .ToArray();
        }
    }
}
