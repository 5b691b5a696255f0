using UnityEngine;

namespace WS_HP.FybCommon;

/// <summary>The machine's number boards: three 3D texts on the front of its score board box.</summary>
public static class Digits
{
    private static readonly string[] Boards = { "High", "Score", "Time" };

    /// <summary>Adds the Score, Time and High boards under the machine's "hp_Score" box.</summary>
    public static void Build(GameObject machine)
    {
        var box = machine.transform.Find("hp_Score");
        if (box == null) return;
        for (var i = 0; i < Boards.Length; i++)
        {
            var board = new GameObject(Boards[i]);
            board.transform.SetParent(box, false);
            // Across the face that looks at the player (-z), left to right: High, Score, Time.
            board.transform.localPosition = new Vector3(-0.42f + i * 0.42f, 0f, -0.11f);
            var text = board.AddComponent<TextMesh>();
            text.anchor = TextAnchor.MiddleCenter;
            text.characterSize = 0.05f;
            text.color = new Color(1f, 0.55f, 0.1f);
            text.text = "0";
        }
    }

    public static void Show(GameObject machine, string name, int value)
    {
        var text = machine.transform.Find("hp_Score/" + name)?.gameObject.GetComponent<TextMesh>();
        if (text != null) text.text = value.ToString();
    }
}
