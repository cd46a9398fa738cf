// Stand-in for 2D Toolkit's tk2dUIScrollableArea (not the library): holds the scroll value and lengths, and places the content for the value.
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	public enum Axes
	{
		XAxis, YAxis
	}

	public Axes scrollAxes = Axes.YAxis;
	public GameObject contentContainer;
	public tk2dUIItem backgroundUIItem;

	float value;
	float contentLength;
	float visibleAreaLength = 1;

	// 0 at the start of the content, 1 at its end.
	public float Value
	{
		get { return value; }
		set
		{
			this.value = Mathf.Clamp01(value);
			PlaceContent();
		}
	}

	public float ContentLength
	{
		get { return contentLength; }
		set
		{
			contentLength = value;
			PlaceContent();
		}
	}

	public float VisibleAreaLength
	{
		get { return visibleAreaLength; }
		set
		{
			visibleAreaLength = value;
			PlaceContent();
		}
	}

	// Without renderer bounds the content reaches as far as its farthest child along the axis.
	public float MeasureContentLength()
	{
		float length = 0;
		if (contentContainer != null)
		{
			foreach (Transform child in contentContainer.transform)
			{
				Vector3 p = child.localPosition;
				length = Mathf.Max(length, scrollAxes == Axes.XAxis ? p.x : -p.y);
			}
		}
		return length;
	}

	void PlaceContent()
	{
		if (contentContainer == null)
		{
			return;
		}
		float offset = value * Mathf.Max(0, contentLength - visibleAreaLength);
		Vector3 p = contentContainer.transform.localPosition;
		if (scrollAxes == Axes.XAxis)
		{
			p.x = -offset;
		}
		else
		{
			p.y = offset;
		}
		contentContainer.transform.localPosition = p;
	}
}
