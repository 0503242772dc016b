using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One saved test result. A read test keeps its grid, settings and completion time; a find test also keeps its target
/// character, how many there were, the target positions and the hits in the order they were found.
/// </summary>
public struct ResultStruct
{
    public string type;
    public string dateTime;
    public bool hasColorGlasses;
    public bool hasSpace;
    public string characters;
    public Color32 color;
    public string remarks;
    public List<string> grid;
    public List<string> colorPattern;
    public float completionTime;
    public string character;
    public int count;
    public int totalHits;
    public int timeLimit;
    public List<int> positions;
    public List<int> hits;
}
