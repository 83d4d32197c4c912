using System;
using System.Collections.Generic;
using RENMETIX;
using UnityEngine;
using Xunit;

public class EditorDrawingTests
{
    /// <summary> The editor hands its own GUI in; this one records the tree nodes and text drawn. </summary>
    class RecordingGUI : RENMETIX.EditorGUI
    {
        public List<string> drawn = new List<string>();
        int indent;

        /// <summary>
        /// Returning true opens the node, so the system's own drawing runs beneath it.
        /// </summary>
        public override bool TreeNode(string txt)
        {
            drawn.Add(txt);
            return true;
        }

        /// <summary>
        /// The indent prefix shows that each system's text is drawn one level in from its tree
        /// node, as in "1:a".
        /// </summary>
        public override void Text(string txt) => drawn.Add(indent + ":" + txt);
        public override void TreePop() { }
        public override int GetIndent() => indent;
        public override void SetIndent(int indent) => this.indent = indent;
        /// <summary>
        /// Any call beyond tree nodes, text and indent fails the test, which pins system drawing to
        /// those members.
        /// </summary>
        public override void BeginHorizontal() => throw new NotSupportedException();
        public override void EndHorizontal() => throw new NotSupportedException();
        public override bool Button(string txt) => throw new NotSupportedException();
        public override bool Checkbox(string txt, ref bool value, UnityEngine.Object asset = null) => throw new NotSupportedException();
        public override void DrawTexture(Texture2D texture, int width, int height) => throw new NotSupportedException();
        public override bool Vector3(string txt, ref UnityEngine.Vector3 value) => throw new NotSupportedException();
        public override bool Float(string txt, ref float value, UnityEngine.Object asset = null) => throw new NotSupportedException();
        public override bool Color(string txt, ref UnityEngine.Color value) => throw new NotSupportedException();
        public override bool Int(string txt, ref int value, UnityEngine.Object asset = null) => throw new NotSupportedException();
        public override bool ObjectField<T>(string txt, ref T obj, UnityEngine.Object asset = null) => throw new NotSupportedException();
        public override bool Object<T>(string txt, T obj) => throw new NotSupportedException();
        public override void Select(UnityEngine.Object obj) => throw new NotSupportedException();
        public override void Space(float width = 6.0f) => throw new NotSupportedException();
        public override bool InputText(string txt, ref string inputText) => throw new NotSupportedException();
        public override void SetDirty(UnityEngine.Object asset) => throw new NotSupportedException();
    }

    class DrawnB : SystemManager.System
    {
        public override void DrawEditor(RENMETIX.EditorGUI gui) => gui.Text("b");
    }

    class DrawnA : SystemManager.System
    {
        public override void DrawEditor(RENMETIX.EditorGUI gui) => gui.Text("a");
    }

    /// <summary>
    /// Without a DrawEditor override this system gets no tree node at all.
    /// </summary>
    class Undrawn : SystemManager.System
    {
    }

    [Fact]
    public void SystemsThatDrawAreDrawnInNameOrderAndFiltered()
    {
        var systems = new World().Systems;
        // Added out of name order, B before A, yet A is drawn first.
        systems.Add(new DrawnB());
        systems.Add(new Undrawn());
        systems.Add(new DrawnA());
        systems.PostProcess();

        var gui = new RecordingGUI();
        systems.DrawEditors(null, gui);
        Assert.Equal(new[] { "DrawnA", "1:a", "DrawnB", "1:b" }, gui.drawn);

        gui = new RecordingGUI();
        // The lower-case filter still matches DrawnB and leaves DrawnA out, so the filter folds
        // case.
        systems.DrawEditors("drawnb", gui);
        Assert.Equal(new[] { "DrawnB", "1:b" }, gui.drawn);
    }
}
