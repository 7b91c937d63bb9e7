/// <summary>
/// Enumerations for toggle visual states, toggle transition styles, and categories of interactable
/// display points.
/// </summary>
public enum ToggleStateC {Normal = 1, Selected = 2, Highlighted = 3, Down = 4, Disabled = 5}
public enum ToggleTypeC { SpriteSwap = 1, ColorTint = 2, Animation = 3 }
public enum InteractableDisplayCategory { InspectPoint, NavigationPoint, TravelPoint, OverworldPoint}
