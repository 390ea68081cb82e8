using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Assets.Scripts {
	/// <summary>
	/// A base class for managers that support zooming like the Canvas, Flags, and Sprite managers.
	/// </summary>
	public abstract class ZoomableManager<T> : ManagerBase<T>, IZoomableManager where T : MonoBehaviour {
		/// <summary>
		/// The bounding area that scrolling in clicked on must be within.
		/// </summary>
		[Header("Zoomable Draw Area")]
		public RectTransform DrawAreaRoot;

		/// <summary>
		/// Text that shows the current zoom level.
		/// </summary>
		public TextMeshProUGUI ZoomScaleText;

		/// <summary>
		/// Additional icons to enlarge with other icons.
		/// </summary>
		public List<Transform> AdditionalScaleRoots = new List<Transform>();

		/// <summary>
		/// Root that other draw items are inside of. This is resized up to 16x.
		/// </summary>
		public Transform DrawScaleRoot;

		/// <summary>
		/// The default amount to zoom to.
		/// </summary>
		public int ZoomAmount = 8;

		/// <summary>
		/// Current delta position of the scroll wheel, for detecting scrolls up and down.
		/// </summary>
		float scrollDelta = 0.0f;

		/// <summary>
		/// Changes the zoom level, in the range of 1-16X.
		/// </summary>
		public int ZoomScale {
			get {
				return ZoomAmount;
			}
			set {
				// Clamping keeps ZoomAmount within 1 to 16, so setting 20 gives 16 and setting 0
				// gives 1.
				ZoomAmount = Mathf.Clamp(value, 1, 16);

				// The draw root and every extra root get the same scale, which keeps icons in step
				// with the drawing.
				DrawScaleRoot.localScale = Vector3.one * ZoomAmount;
				ZoomScaleText.text = ZoomAmount + "X";

				foreach (Transform t in AdditionalScaleRoots) {
					t.localScale = Vector3.one * ZoomAmount;
				}
			}
		}

		/// <summary>
		/// Check if the scroll wheel is moved up or down and then zoom in and out.
		/// </summary>
		public virtual void Update() {
			//If the mouse is within scroll range
			if (Functions.ContainsPoint(DrawAreaRoot, Input.mousePosition))
				this.scrollDelta += Input.mouseScrollDelta.y;

			// Wheel movement builds up here, and each whole unit is one zoom step. A delta of 2.5
			// zooms in twice and carries 0.5 over to the next frame.
			while (this.scrollDelta >= 1.0f) {
				this.scrollDelta -= 1.0f;
				ZoomScale += 1;
			}
			while (this.scrollDelta <= -1.0f) {
				this.scrollDelta += 1.0f;
				ZoomScale -= 1;
			}
		}

		/// <summary>
		/// Reset the zoom level.
		/// </summary>
		public override void ResetView() {
			// ZoomAmount already holds the current zoom, so this reapplies it and brings the text
			// and scales back in line with it.
			ZoomScale = this.ZoomAmount;
		}
	}
}
