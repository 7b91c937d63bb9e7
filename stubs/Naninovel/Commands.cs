// Stand-in for Naninovel's commands: the Command base, its parameter types and the built-in
// commands that the game runs (ShowUI, HideUI, HideAllActors, Skip).
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Naninovel
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandAliasAttribute : Attribute
    {
        public string Alias { get; }
        public CommandAliasAttribute(string alias) { Alias = alias; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExpressionFunctionsAttribute : Attribute { }

    public abstract class Command
    {
        public abstract UniTask ExecuteAsync(AsyncToken asyncToken = default);
        public static bool Assigned(ICommandParameter parameter) => parameter != null && parameter.HasValue;
    }

    public interface ICommandParameter
    {
        bool HasValue { get; }
    }

    public abstract class CommandParameter<TValue> : ICommandParameter
    {
        TValue value;
        public bool HasValue { get; private set; }
        public TValue Value { get => value; set { this.value = value; HasValue = true; } }
        public override string ToString() => HasValue ? Value?.ToString() : null;
    }

    public readonly struct NullableString
    {
        readonly string value;
        public NullableString(string value) { this.value = value; }
        public static implicit operator NullableString(string value) => new NullableString(value);
        public static implicit operator string(NullableString value) => value.value;
        public override string ToString() => value;
    }

    // A null parameter converts to null (or to the value type's default).
    public class StringParameter : CommandParameter<string>
    {
        public static implicit operator StringParameter(string value) => new StringParameter { Value = value };
        public static implicit operator string(StringParameter parameter) => parameter?.Value;
    }

    public class StringListParameter : CommandParameter<List<NullableString>>
    {
        public static implicit operator StringListParameter(List<string> value) => new StringListParameter { Value = value.Select(v => (NullableString)v).ToList() };
    }

    public class BooleanParameter : CommandParameter<bool>
    {
        public static implicit operator BooleanParameter(bool value) => new BooleanParameter { Value = value };
        public static implicit operator bool(BooleanParameter parameter) => parameter?.Value ?? false;
    }

    public class IntegerParameter : CommandParameter<int>
    {
        public static implicit operator IntegerParameter(int value) => new IntegerParameter { Value = value };
        public static implicit operator int(IntegerParameter parameter) => parameter?.Value ?? 0;
    }
}

namespace Naninovel.Commands
{
    /// <summary>
    /// Goto only holds the attribute here; in Naninovel, Goto is the command that jumps to another
    /// script or label.
    /// </summary>
    public static class Goto
    {
        // Marks a service that Goto does not reset.
        [AttributeUsage(AttributeTargets.Class)]
        public sealed class DontResetAttribute : Attribute { }
    }

    public class ShowUI : Command
    {
        public StringListParameter UINames;

        public override UniTask ExecuteAsync(AsyncToken asyncToken = default) => SetVisible(UINames, true);

        // Unknown names are logged by the UI manager.
        internal static UniTask SetVisible(StringListParameter names, bool visible)
        {
            // Visibility is switched at once here; Naninovel's command changes it over a fade
            // duration.
            foreach (string name in names.Value)
            {
                var ui = Engine.GetService<IUIManager>().GetUI(name);
                if (ui != null) ui.Visible = visible;
            }
            return UniTask.CompletedTask;
        }
    }

    public class HideUI : Command
    {
        public StringListParameter UINames;

        public override UniTask ExecuteAsync(AsyncToken asyncToken = default) => ShowUI.SetVisible(UINames, false);
    }

    // Actors are the objects holding a TransitionalSpriteRenderer.
    public class HideAllActors : Command
    {
        public BooleanParameter Remove;

        public override UniTask ExecuteAsync(AsyncToken asyncToken = default)
        {
            // Actors are switched off at once here; Naninovel hides its actors through their
            // managers over a duration.
            foreach (var actor in World.Components<TransitionalSpriteRenderer>().ToList())
            {
                actor.gameObject.SetActive(false);
                if (Remove) UnityEngine.Object.Destroy(actor.gameObject);
            }
            return UniTask.CompletedTask;
        }
    }

    public class Skip : Command
    {
        public BooleanParameter Enable;

        public override UniTask ExecuteAsync(AsyncToken asyncToken = default)
        {
            Engine.GetService<IScriptPlayer>().SkipActive = Enable;
            return UniTask.CompletedTask;
        }
    }
}
