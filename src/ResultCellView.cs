/*
 * Shows one row of the results list in an EnhancedScroller. SetData copies a ScrollerData item's
 * text, colour and index into the row's UI fields. Select and delete clicks are passed to the
 * assigned delegates, if any.
 */
using EnhancedUI.EnhancedScroller;

using UnityEngine;
using UnityEngine.UI;

public class ResultCellView : EnhancedScrollerCellView {
	public SelectedDelegate selected;
	public DeletedDelegate deleted;

	public Text typeText;
	public Text titleText;
	public Text remarksText;
	public Image colorImage;
	public Text resultText;

    /// <summary>
    /// Copied from the data so that a delegate receiving this cell can find its entry.
    /// </summary>
    public int index;

    public void SetData(ScrollerData data) {
		typeText.text = data.type;
		titleText.text = data.title;
		remarksText.text = data.remarks;
		colorImage.color = data.color;
		resultText.text = data.result;
        index = data.index;
	}

	public void OnSelected() {
		if (selected != null) {
			selected(this);
		}
	}

	public void OnDeleted() {
		if (deleted != null) {
			deleted(this);
		}
	}

	public delegate void SelectedDelegate(EnhancedScrollerCellView cellView);
	public delegate void DeletedDelegate(EnhancedScrollerCellView cellView);
}
