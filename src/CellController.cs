using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cell of a grid: its character, the character's colour and the cell's own background Image.
/// </summary>
public class CellController : MonoBehaviour
{
    public Text Content;

    public void SetContent(string content)
    {
        Content.text = content;
    }

    /// <summary>
    /// Colour cue for colour glasses: "0" is green, "1" is red.
    /// </summary>
    public void SetColorCode(string colorCode)
    {
        Content.color = colorCode == "0" ? Color.green : Color.red;
    }

    public void SetContentColor(Color color)
    {
        Content.color = color;
    }

    public void SetBackgroundColor(Color color)
    {
        GetComponent<Image>().color = color;
    }

    public void SetBackgroundTransparent()
    {
        GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
    }
}
