// Stand-in for Naninovel's script player and expressions: plays .nani scripts line by line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Naninovel
{
    public interface IScriptPlayer
    {
        bool Playing { get; }
        bool SkipActive { get; set; }
        UniTask PreloadAndPlayAsync(string scriptName, string label = null);
        void Stop();
    }

    // Scripts live in the data folder as <name>.nani. Lines: "; comment", "# label",
    // "@command param:value ..." and text, printed to the log with {expressions} filled in.
    public class ScriptPlayer : IScriptPlayer
    {
        int playId;

        public bool Playing { get; private set; }
        public bool SkipActive { get; set; }

        // Returns once playing has started; playing another script stops this one.
        public UniTask PreloadAndPlayAsync(string scriptName, string label = null)
        {
            var path = Path.Combine(Application.dataPath, scriptName + ".nani");
            if (!File.Exists(path))
            {
                Debug.LogError("Script '" + scriptName + "' not found at " + path);
                return UniTask.CompletedTask;
            }
            var lines = File.ReadAllLines(path).Select(l => l.Trim()).ToArray();
            var start = string.IsNullOrEmpty(label) ? 0 : Array.FindIndex(lines, l => l.StartsWith("#") && l.Substring(1).Trim() == label);
            if (start < 0)
            {
                Debug.LogError("Label '" + label + "' not found in script '" + scriptName + "'.");
                return UniTask.CompletedTask;
            }
            Playing = true;
            // Playing runs unawaited, so the returned task is already complete; Naninovel's
            // completes only after the script's resources are preloaded.
            PlayAsync(lines, start, ++playId).Forget();
            return UniTask.CompletedTask;
        }

        // Playing ends after the current command.
        public void Stop()
        {
            playId++;
            Playing = false;
        }

        async UniTask PlayAsync(string[] lines, int index, int id)
        {
            for (; index < lines.Length && id == playId; index++)
            {
                var line = lines[index];
                if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
                // Text goes straight to the log here; Naninovel prints it through a text printer
                // and waits for the player to continue.
                if (line[0] != '@') Debug.Log(Regex.Replace(line, @"\{([^}]*)\}", m => Expressions.Evaluate(m.Groups[1].Value)?.ToString()));
                else
                {
                    try { if (ParseCommand(line) is Command command) await command.ExecuteAsync(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            if (id == playId) Playing = false;
        }

        static Command ParseCommand(string line)
        {
            var tokens = Regex.Matches(line.Substring(1), @"(?:""[^""]*""|\S)+").Select(m => m.Value).ToList();
            var type = Engine.Types().FirstOrDefault(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract &&
                (string.Equals(t.GetCustomAttribute<CommandAliasAttribute>()?.Alias, tokens[0], StringComparison.OrdinalIgnoreCase)
                 || string.Equals(t.Name, tokens[0], StringComparison.OrdinalIgnoreCase)));
            if (type == null)
            {
                Debug.LogError("Unknown command: " + line);
                return null;
            }
            var command = (Command)Activator.CreateInstance(type);
            foreach (var token in tokens.Skip(1))
            {
                // A token with no colon gets an empty name, which no field has; Naninovel assigns
                // such a value to the command's nameless parameter.
                var colon = token.IndexOf(':');
                var name = colon < 0 ? string.Empty : token.Substring(0, colon);
                var value = token.Substring(colon + 1).Trim('"');
                if (name == "if")
                {
                    if (!Convert.ToBoolean(Expressions.Evaluate(value))) return null;
                    continue;
                }
                var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field == null)
                {
                    Debug.LogError("Unknown parameter '" + name + "' in: " + line);
                    return null;
                }
                field.SetValue(command, ParseParameter(field.FieldType, value));
            }
            return command;
        }

        static object ParseParameter(Type type, string value)
        {
            // Values are taken as literals here; Naninovel also evaluates {expressions} inside
            // them.
            if (type == typeof(StringListParameter)) return (StringListParameter)value.Split(',').Select(v => v.Trim()).ToList();
            if (type == typeof(BooleanParameter)) return (BooleanParameter)bool.Parse(value);
            if (type == typeof(IntegerParameter)) return (IntegerParameter)int.Parse(value, CultureInfo.InvariantCulture);
            return (StringParameter)value;
        }
    }

    // Expressions: true/false, calls of [ExpressionFunctions] methods with literal arguments, and
    // custom variable names.
    static class Expressions
    {
        internal static object Evaluate(string expression)
        {
            expression = expression.Trim();
            // Naninovel's expressions also handle operators and arithmetic, which this evaluator
            // does not.
            if (bool.TryParse(expression, out var boolean)) return boolean;
            var call = Regex.Match(expression, @"^(\w+)\s*\((.*)\)$");
            if (call.Success)
            {
                var method = Engine.Types().Where(t => t.IsDefined(typeof(ExpressionFunctionsAttribute)))
                    .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    .FirstOrDefault(m => m.Name == call.Groups[1].Value);
                if (method != null)
                {
                    var literals = Regex.Matches(call.Groups[2].Value, @"""[^""]*""|[^,\s]+").Select(m => m.Value).ToList();
                    var parameters = method.GetParameters();
                    var args = literals.Select((l, i) => Convert.ChangeType(l.Trim('"'), parameters[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
                    return method.Invoke(null, args);
                }
            }
            var value = Engine.GetService<ICustomVariableManager>()?.GetVariableValue(expression);
            if (value == null) Debug.LogError("Failed to evaluate expression '" + expression + "'.");
            return value;
        }
    }
}
