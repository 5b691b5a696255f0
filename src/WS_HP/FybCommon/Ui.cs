using UnityEngine;

namespace WS_HP.FybCommon;

/// <summary>Flat boxes and text through Unity's immediate GUI; call from OnGUI only.</summary>
public static class Ui
{
    // GUIStyle can only be made while OnGUI runs, so it is made on the first Text call.
    private static GUIStyle? _style;

    public static void Fill(Rect r, Color c)
    {
        GUI.color = c;
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = Color.white;
    }

    /// <summary>
    /// Draws text tinted by <paramref name="c"/>. <paramref name="wrap"/> breaks a line that is wider
    /// than the rect onto the next line, for text that must stay inside a box, such as the end
    /// card's lines whose length depends on the score and the caller's note.
    /// </summary>
    public static void Text(Rect r, string text, int size, Color c, TextAnchor anchor, bool bold = false, bool wrap = false)
    {
        _style ??= new GUIStyle();
        _style.fontSize = size;
        _style.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
        _style.alignment = anchor;
        _style.wordWrap = wrap;
        GUI.color = c;
        GUI.Label(r, text, _style);
        GUI.color = Color.white;
    }
}
