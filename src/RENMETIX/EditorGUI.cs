/*
 * Defines an abstract immediate-mode editor drawing API. Subclasses implement the primitives, such
 * as fields, buttons, tree nodes and indentation, and the concrete helpers are built from them.
 * IndentScope and HorizontalScope make a begin call in their constructor and the matching end call
 * in Dispose, so using blocks keep indentation and horizontal layout balanced. Each EditorGUI
 * creates an EditorInspector that holds it, along with a table mapping field types to inspectors,
 * seeded with built-in entries for string, float, bool, IntPtr, int, long and ulong.
 */
using System;
using System.Collections.Generic;
using RENMETIX.Profiling;
using UnityEngine;

namespace RENMETIX
{

public abstract class EditorGUI
{
  private EditorInspector inspector;

  /// <summary>
  /// The inspector is built in the base constructor, before any subclass constructor body has run.
  /// </summary>
  public EditorGUI()
  {
    inspector = new EditorInspector(this);
  }
  public HorizontalScope AutoHorizontal()
  {
    return new HorizontalScope(this);
  }
  public IndentScope AutoIndent(int indentDelta = 1)
  {
    return new IndentScope(indentDelta, this);
  }
  public bool Object<T>(T obj) where T : UnityEngine.Object
  {
    // Builds a default label from the object's name, or "Select: null" when obj is null, and
    // forwards to the abstract overload.
    return Object<T>((obj != null) ? $"Select: {obj.name}" : $"Select: null", obj);
  }
  /// <summary>
  /// Calls expandedCB one indent level deeper only when the node is expanded, and TreePop also runs
  /// only then, so implementations must pair TreePop with expanded nodes only.
  /// </summary>
  public void TreeNode(string txt, Action expandedCB)
  {
    var expanded = TreeNode(txt);
    if (!expanded) return;
    using (AutoIndent())
    {
      expandedCB();
    }
    TreePop();
  }

  public abstract void BeginHorizontal();
  public abstract void EndHorizontal();
  public abstract bool Button(string txt);
  public abstract bool Checkbox(string txt, ref bool value, UnityEngine.Object asset = null);
  public abstract void DrawTexture(Texture2D texture, int width, int height);
  public abstract bool Vector3(string txt, ref UnityEngine.Vector3 value);
  public abstract bool Float(string txt, ref float value, UnityEngine.Object asset = null);
  public abstract bool Color(string txt, ref UnityEngine.Color value);
  public abstract bool Int(string txt, ref int value, UnityEngine.Object asset = null);
  public abstract int GetIndent();
  public abstract void SetIndent(int indent);
  public abstract bool ObjectField<T>(string txt, ref T obj, UnityEngine.Object asset = null) where T : UnityEngine.Object;
  public abstract bool Object<T>(string txt, T obj) where T : UnityEngine.Object;
  public abstract void Select(UnityEngine.Object obj);
  public abstract void Space(float width = 6.0f);
  public abstract void Text(string txt);
  public abstract bool InputText(string txt, ref string inputText);
  public abstract bool TreeNode(string txt);
  public abstract void TreePop();
  public abstract void SetDirty(UnityEngine.Object asset);

  public struct IndentScope : IDisposable
  {
    int indentDelta;
    EditorGUI gui;
    public IndentScope(int indentDelta, EditorGUI gui)
    {
      this.indentDelta = indentDelta;
      this.gui = gui;
      // Indentation is applied relative to the current value, and Dispose subtracts the same
      // delta, so nested scopes unwind to the starting indent.
      gui.SetIndent(gui.GetIndent() + indentDelta);
    }
    public void Dispose()
    {
      gui.SetIndent(gui.GetIndent() - indentDelta);
    }
  }

  public struct HorizontalScope : IDisposable
  {
    EditorGUI gui;
    public HorizontalScope(EditorGUI gui)
    {
      this.gui = gui;
      // The horizontal group opens at construction and closes only when the scope is disposed.
      gui.BeginHorizontal();
    }
    public void Dispose()
    {
      gui.EndHorizontal();
    }
  }
}

/// <summary>
/// Draws fields of one type for the EditorInspector.
/// </summary>
public interface IFieldInspector
{
}

public partial class EditorInspector
{
  private EditorGUI inspectedGui;

  public EditorInspector(EditorGUI gui)
  {
    // Goes through the write-only gui property into inspectedGui.
    this.gui = gui;

    this.registerFieldInspector(typeof(string), new StringInspector());
    this.registerFieldInspector(typeof(float), new FloatInspector());
    this.registerFieldInspector(typeof(bool), new BoolInspector());
    this.registerFieldInspector(typeof(IntPtr), new IntPtrInspector());
    this.registerFieldInspector(typeof(int), new IntInspector());
    this.registerFieldInspector(typeof(long), new LongInspector());
    this.registerFieldInspector(typeof(ulong), new ULongInspector());
  }

  /// <summary>
  /// Registering a type again replaces its inspector instead of throwing, so the built-in entries
  /// can be overridden.
  /// </summary>
  public void registerFieldInspector(Type fieldType, IFieldInspector inspector)
  {
    fieldInspectors[fieldType] = inspector;
  }

  EditorGUI gui { set { inspectedGui = value; } }

  public class StringInspector : IFieldInspector
  {
  }
  public class BoolInspector : IFieldInspector
  {
  }
  public class FloatInspector : IFieldInspector
  {
  }
  public class IntInspector : IFieldInspector
  {
  }
  public class IntPtrInspector : IFieldInspector
  {
  }
  public class LongInspector : IFieldInspector
  {
  }
  public class ULongInspector : IFieldInspector
  {
  }

  private Dictionary<Type, IFieldInspector> fieldInspectors = new Dictionary<Type, IFieldInspector>();
  private Dictionary<Type, System.Reflection.FieldInfo[]> fieldsByType = new Dictionary<Type, System.Reflection.FieldInfo[]>();
}

}
