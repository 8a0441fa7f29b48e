/*
 * Lays out text in a rectangular box by driving a TextMesh on a child object, which is found among
 * the children or created on demand. Layout setters store values and mark the layout dirty.
 * LateUpdate, TextWidth and TextHeight then rebuild it, placing the mesh by alignment and anchor
 * and then either squeezing and truncating a single line or wrapping at break points found by a
 * regular expression. Color and ScaleFactor go to the mesh at once. Measuring works by setting
 * trial strings on the mesh and reading its renderer bounds, so the mesh text is overwritten
 * during layout.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Rebar.Ui
{
	[ExecuteInEditMode]
	public class TextBox : MonoBehaviour, IResizable
	{
		public enum HorizontalAlignment { Left, Center, Right }
		public enum VerticalAlignment { Top, Middle, Bottom }

		[SerializeField] private string text = "Hello, world!";
		[SerializeField] private Font font;
		[SerializeField] private int fontSize = 24;
		[SerializeField] private float scaleFactor = 1.0f;
		[SerializeField] private FontStyle fontStyle;

		[SerializeField] private Vector2 size = new Vector2(4.0f, 1.0f);
		[SerializeField] private Vector2 anchor = new Vector2(0.5f, 0.5f);

		[SerializeField] private VerticalAlignment verticalAlignment = VerticalAlignment.Middle;
		[SerializeField] private HorizontalAlignment horizontalAlignment;
		[SerializeField] private bool wrap;
		[SerializeField] private float minSquish = 0.8f;

		[SerializeField] private Color color = Color.white;

		private TextMesh textMesh;
		/// <summary>
		/// Set by every setter that affects layout and cleared only at the end of UpdateLayout.
		/// </summary>
		private bool layoutDirty;

		public string Text
		{
			get { return this.text; }
			set
			{
				// Null is stored as an empty string so layout code can index into the text and
				// take substrings.
				this.text = value ?? string.Empty;
				this.layoutDirty = true;
			}
		}

		public Font Font
		{
			get { return this.font; }
			set
			{
				this.font = value;
				this.layoutDirty = true;
			}
		}

		public int FontSize
		{
			get { return this.fontSize; }
			set
			{
				this.fontSize = value;
				this.layoutDirty = true;
			}
		}

		public float ScaleFactor
		{
			set
			{
				this.findOrCreateTextMesh();
				this.scaleFactor = value;
				if (textMesh != null)
				{
					// Applied straight to the mesh without a layout pass. The mesh font size is
					// four times fontSize times the scale, while character size shrinks by the
					// same scale, so fontSize 24 at scale 2 gives 192 and 0.05.
					textMesh.fontSize = (int) (this.fontSize*4*scaleFactor);
					textMesh.characterSize = 0.1f/scaleFactor;
				}
			}
		}

		public FontStyle FontStyle
		{
			get { return this.fontStyle; }
			set
			{
				this.fontStyle = value;
				this.layoutDirty = true;
			}
		}

		public Vector2 Size
		{
			get { return this.size; }
			set
			{
				this.size = value;
				this.layoutDirty = true;
			}
		}

		public Vector2 Anchor
		{
			get { return this.anchor; }
			set
			{
				this.anchor = value;
				this.layoutDirty = true;
			}
		}

		public VerticalAlignment VerticalAlign
		{
			get { return this.verticalAlignment; }
			set
			{
				this.verticalAlignment = value;
				this.layoutDirty = true;
			}
		}

		public HorizontalAlignment HorizontalAlign
		{
			get { return this.horizontalAlignment; }
			set
			{
				this.horizontalAlignment = value;
				this.layoutDirty = true;
			}
		}

		public bool Wrap
		{
			get { return this.wrap; }
			set
			{
				this.wrap = value;
				this.layoutDirty = true;
			}
		}

		public float MinSquish
		{
			get { return this.minSquish; }
			set
			{
				this.minSquish = value;
				this.layoutDirty = true;
			}
		}

		public Color Color
		{
			get { return this.color; }
			set
			{
				this.findOrCreateTextMesh();
				this.color = value;
				this.textMesh.color = this.color;
			}
		}

		public float TextWidth
		{
			get
			{
				this.findOrCreateTextMesh();
				if (this.layoutDirty)
				{
					this.UpdateLayout();
				}
				// Renderer bounds are in world space, so this width includes the scaling of every
				// ancestor.
				return this.textMesh.GetComponent<Renderer>().bounds.size.x;
			}
		}

		public float TextHeight
		{
			get
			{
				this.findOrCreateTextMesh();
				if (this.layoutDirty)
				{
					this.UpdateLayout();
				}
				return this.textMesh.GetComponent<Renderer>().bounds.size.y;
			}
		}


		public void Start()
		{
			this.findOrCreateTextMesh();
		}

		private void findOrCreateTextMesh()
		{
			if (this.textMesh == null)
			{
				// Includes inactive children and reuses the first mesh found.
				TextMesh[] children = this.GetComponentsInChildren<TextMesh>(true);
				if (children.Length > 0)
				{
					this.textMesh = children[0];
				}

				if (this.textMesh == null)
				{
					GameObject obj = new GameObject("TextBox Text Mesh Renderer");
					obj.transform.SetParent(this.transform);

					// A new mesh gets a renderer with shadows off, and then the box's colour and
					// font settings.
					MeshRenderer renderer = (MeshRenderer) obj.AddComponent(typeof (MeshRenderer));
					renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					renderer.receiveShadows = false;

					this.textMesh = (TextMesh) obj.AddComponent(typeof (TextMesh));
					this.textMesh.color = this.color;
					this.ApplyFont();
					this.textMesh.color = this.color;
				}
			}
		}

		private TextAnchor getTextAnchor()
		{
			switch (this.horizontalAlignment)
			{
			case HorizontalAlignment.Left:
				switch (this.verticalAlignment)
				{
				case VerticalAlignment.Top: return TextAnchor.UpperLeft;
				case VerticalAlignment.Middle: return TextAnchor.MiddleLeft;
				case VerticalAlignment.Bottom: return TextAnchor.LowerLeft;
				}
				break;
			case HorizontalAlignment.Center:
				switch (this.verticalAlignment)
				{
				case VerticalAlignment.Top: return TextAnchor.UpperCenter;
				case VerticalAlignment.Middle: return TextAnchor.MiddleCenter;
				case VerticalAlignment.Bottom: return TextAnchor.LowerCenter;
				}
				break;
			case HorizontalAlignment.Right:
				switch (this.verticalAlignment)
				{
				case VerticalAlignment.Top: return TextAnchor.UpperRight;
				case VerticalAlignment.Middle: return TextAnchor.MiddleRight;
				case VerticalAlignment.Bottom: return TextAnchor.LowerRight;
				}
				break;
			}

			// Shouldn't actually reach this line.
			return TextAnchor.UpperLeft;
		}

		public void Resize(Vector2 deltaSize, Vector2 deltaPosition)
		{
			// A zero deltaSize leaves the layout untouched.
			if (deltaSize != Vector2.zero)
			{
				this.size += deltaSize;
				this.layoutDirty = true;
			}
		}

		private void LateUpdate()
		{
			if (this.layoutDirty)
			{
				UpdateLayout();
			}
			// The colour is pushed every frame, so textMesh must already exist, which Start
			// ensures.
			this.textMesh.color = this.color;
		}

		public void OnDrawGizmosSelected()
		{
			Gizmos.matrix = this.transform.localToWorldMatrix;
			// The box centre is offset by size times (0.5 - anchor). With anchor (0.5, 0.5) the
			// box is centred on the origin; with anchor (0, 0) the origin is its lower-left
			// corner.
			Gizmos.DrawWireCube(new Vector3(size.x*(0.5f - anchor.x), size.y*(0.5f - anchor.y), 0.0f), new Vector3(size.x, size.y));
		}

		/// <summary>
		/// Puts the box's font, size and style on the text mesh; with no font set, the mesh keeps its own.
		/// </summary>
		private void ApplyFont()
		{
			if (this.font != null)
			{
				this.textMesh.font = this.font;
				this.textMesh.GetComponent<Renderer>().material = this.font.material;
			}
			this.textMesh.fontSize = (int) (this.fontSize*4*this.scaleFactor);
			this.textMesh.characterSize = 0.1f/this.scaleFactor;
			this.textMesh.fontStyle = this.fontStyle;
		}

		private void UpdateLayout()
		{
			this.ApplyFont();
			this.textMesh.anchor = getTextAnchor();

			float offsetX = 0.0f;
			float offsetY = 0.0f;

			// Left and right alignment move the mesh to the matching box edge relative to the
			// anchor: with width 4 and anchor x 0.5, left gives -2 and right gives 2. Center
			// alignment always stays on the transform origin.
			switch (this.horizontalAlignment)
			{
			case HorizontalAlignment.Left:
				offsetX = this.size.x*-this.anchor.x;
				break;
			case HorizontalAlignment.Center:
				offsetX = 0.0f;
				break;
			case HorizontalAlignment.Right:
				offsetX = this.size.x*(1.0f - this.anchor.x);
				break;
			}

			switch (this.verticalAlignment)
			{
			case VerticalAlignment.Top:
				offsetY = this.size.y*(1.0f - this.anchor.y);
				break;
			case VerticalAlignment.Middle:
				// The middle and bottom offsets depend on font size and the mesh line spacing, so
				// they change when fontSize changes even if the box height does not.
				offsetY = this.fontSize*2*(1.0f - textMesh.lineSpacing)*1.15f*0.01f;
				break;
			case VerticalAlignment.Bottom:
				offsetY = this.size.y*-this.anchor.y + this.fontSize*4*(1.0f - textMesh.lineSpacing)*1.15f*0.01f;
				break;
			}

			this.textMesh.transform.localPosition = new Vector3(offsetX, offsetY, 0.0f);

			if (!this.wrap)
			{
				this.FitSingleLineInBox();
			}
			else
			{
				this.WrapText();
			}

			this.layoutDirty = false;
		}

		private void FitSingleLineInBox()
		{
			this.textMesh.text = this.text;
			this.textMesh.transform.localScale = Vector3.one;

			// Bounds are in world space, so the box width is scaled by the object's world x scale
			// before the two are compared.
			float ancestorScaling = this.transform.lossyScale.x;

			float width = this.textMesh.GetComponent<Renderer>().bounds.size.x;
			float squish = 1.0f;
			if (width > this.size.x*ancestorScaling)
			{
				// A box 4 wide and text 5 wide give squish 0.8, which the default minimum allows.
				// Text 8 wide would need 0.5, so it is cut to what fits in 4 / 0.8 = 5 units plus
				// an ellipsis, and squish is recomputed from the shorter text and capped at 1.
				squish = this.size.x*ancestorScaling/width;
				if (squish < this.minSquish)
				{
					squish = this.minSquish;
					int lengthThatFits = this.lengthOfStringThatFits(this.text, "...", this.size.x*ancestorScaling/squish);
					this.textMesh.text = this.text.Substring(0, lengthThatFits) + "...";
					squish = this.size.x*ancestorScaling/this.textMesh.GetComponent<Renderer>().bounds.size.x;
					if (squish > 1.0f)
					{
						squish = 1.0f;
					}
				}
				this.textMesh.transform.localScale = new Vector3(squish, 1.0f, 1.0f);
			}
		}

		private int lengthOfStringThatFits(string textToFit, string ellipsis, float maxWidth)
		{
			// We use a binary search to find the greatest length for the string that still fits in the box.
			int lowerBound = 0;
			// Returns the longest prefix length whose text plus the optional ellipsis is no wider
			// than maxWidth, or 0 if no tested prefix fits. Empty input returns 0 without
			// measuring. The mesh is left holding the last trial string, so callers set its text
			// again afterwards.
			int upperBound = textToFit.Length;

			while (lowerBound < upperBound)
			{
				// The new end position to test.
				int test = (lowerBound + upperBound + 1)/2;

				// Dodge surrogate pairs.
				if (Char.IsHighSurrogate(textToFit[test - 1]))
				{
					// A prefix must not end on a high surrogate, so the trial moves one character
					// left, or one right if moving left would reach lowerBound. If neither stays
					// inside the bounds, the search stops.
					if (test - 1 > lowerBound)
					{
						--test;
					}
					else if (test + 1 < upperBound)
					{
						++test;
					}
					else
					{
						break;
					}
				}

				// Try the test value and see if it fits the width.
				string substring = textToFit.Substring(0, test);
				if (ellipsis != null)
				{
					substring += ellipsis;
				}
				this.textMesh.text = substring;
				float testWidth = this.textMesh.GetComponent<Renderer>().bounds.size.x;

				// Rounding the midpoint up lets lowerBound = test always make progress; with
				// bounds 0 and 10, the first trial is length 5.
				if (testWidth > maxWidth)
				{
					// The string is still too wide, so shrink the upper bound just below the test point.
					upperBound = test - 1;
				}
				else
				{
					// The string fits, so try moving the test point right.
					lowerBound = test;
				}
			}

			return lowerBound;
		}

		private delegate void MatchProcessor(int breakingPos);

		private void WrapText()
		{
			this.textMesh.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			// Each match ends at a candidate break position: after a word with its trailing
			// punctuation, or after a single punctuation mark, CJK ideograph or hiragana
			// character.
			var matches = regex.Matches(this.text);

			MatchProcessor processMatch;

			var ancestorScaling = this.textMesh.transform.lossyScale.x;

			var lines = new List<Line>();
			int lineStart = 0;
			int lastBreakingPos = 0;
			// Called with each break position in order. It first closes lines at hard newlines.
			// Then, while the text from lineStart to this break is too wide, it closes a line at
			// the previous break, or, if the line has no earlier break, cuts it by width.
			processMatch = delegate(int breakingPos)
			{
				for (int i = lastBreakingPos; i < breakingPos; ++i)
				{
					if (this.text[i] == '\n')
					{
						lines.Add(new Line(lineStart, i));
						lineStart = i + 1;
						lastBreakingPos = lineStart;
					}
				}

				if (lineStart < breakingPos)
				{
					this.textMesh.text = this.text.Substring(lineStart, breakingPos - lineStart);
				}

				while (lineStart < breakingPos && this.textMesh.GetComponent<Renderer>().bounds.size.x > this.size.x*this.transform.lossyScale.x)
				{
					if (lastBreakingPos > lineStart)
					{
						lines.Add(new Line(lineStart, lastBreakingPos));
						// Resumes one character past the previous break position.
						lineStart = lastBreakingPos + 1;
					}
					else
					{
						// At least one character is taken, or two for a surrogate pair, so an
						// over-wide character cannot stall the loop.
						int lengthThatFits = Mathf.Max(this.lengthOfStringThatFits(this.text.Substring(lineStart, breakingPos - lineStart), null, this.size.x*ancestorScaling), 1);
						if (lengthThatFits == 1 && Char.IsHighSurrogate(this.text[lineStart]))
						{
							++lengthThatFits;
						}
						lines.Add(new Line(lineStart, lineStart + lengthThatFits));
						lineStart += lengthThatFits;
					}
					if (breakingPos > lineStart)
					{
						this.textMesh.text = this.text.Substring(lineStart, breakingPos - lineStart);
					}
				}

				if (lastBreakingPos < breakingPos)
				{
					lastBreakingPos = breakingPos;
				}
			};

			foreach (Match match in matches)
			{
				processMatch(match.Index + match.Length);
			}
			// A final call at the end of the text handles the last words and any trailing
			// newlines.
			processMatch(this.text.Length);

			// Whatever remains after the last break becomes the final line.
			if (lineStart < lastBreakingPos)
			{
				lines.Add(new Line(lineStart, lastBreakingPos));
			}

			var wrappedText = string.Empty;
			foreach (Line line in lines)
			{
				if (wrappedText.Length > 0)
				{
					wrappedText += "\n";
				}
				wrappedText += this.text.Substring(line.start, line.end - line.start);
			}
			this.textMesh.text = wrappedText;
		}

		/// <summary>
		/// A half-open range of text indices: start is included, end is not.
		/// </summary>
		private class Line
		{
			public readonly int start;
			public readonly int end;

			public Line(int start, int end)
			{
				this.start = start;
				this.end = end;
			}
		}

		/// <summary>
		/// Matches optional leading punctuation, then one punctuation mark, one CJK ideograph, one
		/// hiragana character, or a run of other characters that stops at spaces, newlines, dashes
		/// and opening quotes or brackets. After that come optional spaces followed by closing,
		/// connector or dash punctuation.
		/// </summary>
		private static Regex regex = new Regex(@"(\p{P})*(" +
			@"\p{P}|" +// These are the punctuation symbols.
			@"\p{IsCJKUnifiedIdeographs}|" + //These are the Japanese Kanji.
			@"\p{IsHiragana}|" + //These are the Japanese Sylllables
			@"([^\p{Pd}\p{Pi}\p{Ps} \n\p{IsCJKUnifiedIdeographs}\p{IsHiragana}])+)( *(\p{Pc}|\p{Pd}|\p{Pe}|\p{Pf})+)?"); //This section is for English Periods and Ellipsis.

		#region Editor support
		/// <summary>
		/// Called only from the TextBoxEditor. Updates the text to match the properties of this object.
		/// </summary>
		public void UpdateForEditor()
		{
			this.findOrCreateTextMesh();
			if (this.textMesh != null)
			{
				// With no font assigned, the box adopts the font the mesh already has.
				if (this.font == null)
				{
					this.font = this.textMesh.font;
				}
				else
				{
					this.textMesh.font = this.font;
				}
				Renderer renderer = this.textMesh.GetComponent<Renderer>();
				if (this.font != null)
				{
					renderer.material = this.font.material;
				}

				this.textMesh.fontSize = (int) (this.fontSize*4*this.scaleFactor);
				this.textMesh.characterSize = 0.1f/scaleFactor;
				this.textMesh.fontStyle = this.fontStyle;
				this.textMesh.color = this.color;
				this.UpdateLayout();
			}
		}

		/// <summary>
		/// Called only from the TextBoxEditor. Attempts to align this object with its child.
		/// </summary>
		/// <remarks>In most cases, one will want the child items to align with the parent items,, but in the case of text,
		/// which is naturally aligned, we want to let the child control the layout. This simply pushes the TextBox object
		/// in question to align with its child for layout purposes.</remarks>
		public void AlignToChildForEditor()
		{
			this.findOrCreateTextMesh();
			if (this.textMesh != null)
			{
				Vector3 originalPosition = this.textMesh.transform.localPosition;
				this.UpdateLayout();
				// Shifts the box's world position by how far the new layout moved the child's
				// local offset.
				Vector3 delta = originalPosition - this.textMesh.transform.localPosition;
				this.transform.position += delta;
			}
		}
		#endregion
	}
}
