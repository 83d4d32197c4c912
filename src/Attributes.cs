/*
 * Declares marker attributes with no members, all deriving from NoStrip: four apply to classes,
 * Save to structs, classes or fields, and EventHandler to methods.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
[RENMETIX.NoStrip]
public sealed class AddSystemToMainMenu : RENMETIX.NoStrip { }

[AttributeUsage(AttributeTargets.Class)]
[RENMETIX.NoStrip]
public sealed class AddSystemToGameClient : RENMETIX.NoStrip { }

[AttributeUsage(AttributeTargets.Class)]
[RENMETIX.NoStrip]
public sealed class AddSystemToGameSimulation : RENMETIX.NoStrip { }


[AttributeUsage(AttributeTargets.Class)]
[RENMETIX.NoStrip]
public sealed class AddSystemToEditor : RENMETIX.NoStrip { }

/// <summary>
/// Marks a struct, class or field as save data.
/// </summary>
[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Field)]
[RENMETIX.NoStrip]
public sealed class Save : RENMETIX.NoStrip { }

/// <summary>
/// The only one here without the NoStrip attribute on itself;
/// SystemEventManager.RegisterEventHandlers looks for it on methods.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class EventHandler : RENMETIX.NoStrip { }
