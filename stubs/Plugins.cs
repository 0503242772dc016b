// Stand-ins for the asset-store plug-ins the scripts call: EnhancedUI's EnhancedScroller (every row made at once),
// XenStudio's EasyMessageBox (the player prints and closes each box) and Crosstales' FileBrowser (the folder is typed
// at the console; an empty line cancels).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
    }

    public class EnhancedScroller : MonoBehaviour
    {
        internal readonly List<EnhancedScrollerCellView> Cells = new List<EnhancedScrollerCellView>();

        public IEnhancedScrollerDelegate Delegate { get; set; }

        public void ReloadData()
        {
            Cells.ForEach(cell => UnityStandIn.Engine.Destroy(cell.gameObject));
            Cells.Clear();
            // Every reload builds a new view for every row. GetCellViewSize is never called, so
            // row sizes have no effect.
            for (var i = 0; i < Delegate.GetNumberOfCells(this); i++)
            {
                var cell = Delegate.GetCellView(this, i, i);
                cell.transform.SetParent(transform);
                Cells.Add(cell);
            }
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab) => Instantiate(cellPrefab);
    }
}

namespace XenStudio.UI
{
    public enum MessageLayout { Horizontal }

    public enum Buttons { Button1 }

    public enum MultipleCallBehaviours { ShowNewInstance }

    public enum InAnimationTypes { Popup }

    public enum DragTypes { TitleOnly }

    public static class EasyMessageBox
    {
        internal static readonly List<string> Shown = new List<string>();

        public static void Show(string contentMessage, string titleText = null, Sprite icon = null, UnityAction buttonCallback = null,
            bool closeOnBackground = false, UnityAction closeCallback = null, string buttonText = null,
            MessageLayout buttonLayout = MessageLayout.Horizontal, Buttons buttonType = Buttons.Button1,
            MultipleCallBehaviours multipleCalls = MultipleCallBehaviours.ShowNewInstance,
            InAnimationTypes OpenAnimationType = InAnimationTypes.Popup, DragTypes messageBoxDrag = DragTypes.TitleOnly)
        {
            // Only the message and button text are kept; the title, the icon and both callbacks
            // are ignored, so no button callback ever runs.
            Shown.Add(contentMessage + " [" + buttonText + "]");
        }
    }
}

namespace Crosstales.FB
{
    public static class FileBrowser
    {
        public static string OpenSingleFolder(string title, string directory)
        {
            Console.Write(title + ": ");
            return Console.ReadLine()?.Trim() ?? "";
        }
    }
}
