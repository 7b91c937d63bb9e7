// Stand-in for Unity's Input System package: action assets read from .inputactions JSON, maps
// and actions that are enabled and disabled, and PlayerInput sending On<Action> messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public string name { get; internal set; }
        public bool enabled { get; private set; }
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
    }

    public class InputActionMap
    {
        public string name { get; internal set; }
        public List<InputAction> actions { get; } = new List<InputAction>();
        public void Enable() => actions.ForEach(a => a.Enable());
        public void Disable() => actions.ForEach(a => a.Disable());
    }

    public class InputActionAsset
    {
        public List<InputActionMap> actionMaps { get; } = new List<InputActionMap>();

        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset();
            // Only map and action names are read here; Unity's FromJson also loads bindings and
            // control schemes.
            foreach (var map in JsonDocument.Parse(json).RootElement.GetProperty("maps").EnumerateArray())
            {
                var actionMap = new InputActionMap { name = map.GetProperty("name").GetString() };
                foreach (var action in map.GetProperty("actions").EnumerateArray())
                    actionMap.actions.Add(new InputAction { name = action.GetProperty("name").GetString() });
                asset.actionMaps.Add(actionMap);
            }
            return asset;
        }

        /// <summary>
        /// Only names match here, for maps and actions alike; Unity also accepts an ID.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            actionMaps.FirstOrDefault(m => m.name == nameOrId) ?? (throwIfNotFound ? throw new ArgumentException("No action map '" + nameOrId + "'") : null);

        // "map/action", or an action's name in any map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var parts = actionNameOrId.Split('/', 2);
            var found = parts.Length == 2
                ? FindActionMap(parts[0])?.actions.FirstOrDefault(a => a.name == parts[1])
                : actionMaps.SelectMany(m => m.actions).FirstOrDefault(a => a.name == actionNameOrId);
            return found ?? (throwIfNotFound ? throw new ArgumentException("No action '" + actionNameOrId + "'") : null);
        }
    }

    public class InputValue
    {
        readonly object value;
        internal InputValue(object value) { this.value = value; }
        /// <summary>
        /// Get only casts the object passed to Perform here; Unity reads the value from the
        /// action's control.
        /// </summary>
        public TValue Get<TValue>() => (TValue)value;
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; set; }

        /// <summary>Host hook: the player performs an action; On&lt;Action&gt; is sent only while it is enabled.</summary>
        public void Perform(string actionName, object value = null)
        {
            var action = actions?.FindAction(actionName);
            if (action != null && action.enabled) gameObject.SendMessage("On" + action.name, new InputValue(value));
        }
    }
}
