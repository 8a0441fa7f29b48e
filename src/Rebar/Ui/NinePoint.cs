/*
 * Generates a nine-slice mesh for a sprite: border strips keep their size while the middle
 * stretches, tiles or is cropped to fill DesiredSize, measured in world units. Every property
 * setter and Resize marks the component dirty and queues UpdateRendererIfNecessary through a
 * zero-delay Invoke; a rebuild that clears the dirty flag makes later queued calls do nothing. A
 * rebuild pushes texture and color, clamps borders and size, then resetCoordinates lays vertices
 * out row by row from the bottom through computeVertexRow, links them with computeIndexRow and
 * makeRectIndices, and writes the arrays into a mesh on the MeshFilter. LateUpdate reapplies
 * texture and color every frame through a shared MaterialPropertyBlock.
 */
using UnityEngine;

namespace Rebar.Ui {
	/// <summary>
	/// Lets the lifecycle methods run in the editor, so the mesh and tint update while editing a
	/// scene.
	/// </summary>
	[ExecuteInEditMode]
	public class NinePoint : MonoBehaviour, IResizable {
		/// <summary>
		/// Stretch, StretchEdges and StretchKeepCenter share one grid builder, and Tile and
		/// TileEdges share the tiling builder, while Crop falls through to the single-quad branch;
		/// StretchEdges and TileEdges leave the center area without triangles.
		/// </summary>
		public enum DrawMode {
			Stretch,
			Tile,
			StretchEdges,
			TileEdges,
			Crop,
			StretchKeepCenter
		}

		[SerializeField]
		private Sprite sprite;
		[SerializeField]
		private DrawMode drawMode;
		/// <summary>
		/// Border widths are in world units measured inward from each sprite edge;
		/// correctInvalidSettings clamps them to zero or more and leaves at least one pixel of
		/// center between opposite borders.
		/// </summary>
		[SerializeField]
		private float topBorder;
		[SerializeField]
		private float leftBorder;
		[SerializeField]
		private float rightBorder;
		[SerializeField]
		private float bottomBorder;
		/// <summary>
		/// Target size in world units, with the mesh's lower-left corner at pivotOffset; a rebuild
		/// raises each axis to at least the sprite's size and Crop pins it to exactly that size.
		/// </summary>
		[SerializeField]
		private Vector2 desiredSize;

		/// <summary>
		/// Border widths actually used for geometry: copies of the serialized borders, except in
		/// StretchKeepCenter where they are rescaled so the center keeps its native size.
		/// </summary>
		private float renderTopBorder;
		private float renderLeftBorder;
		private float renderRightBorder;
		private float renderBottomBorder;

		[SerializeField]
		private Color color;

		/// <summary>
		/// Set by every setter and Resize; only a rebuild with a sprite assigned clears it, and
		/// Pivot recomputes while it is set.
		/// </summary>
		private bool dirty;
		private Mesh mesh;
		private MaterialPropertyBlock myPropertyBlock;
		/// <summary>
		/// Cached shader property IDs shared by all instances; both start at zero, which Awake
		/// takes as not yet looked up.
		/// </summary>
		private static int ColorID;
		private static int MainTexID;

		public Vector2 DesiredSize {
			get {
				return desiredSize;
			}
			set {
				desiredSize = value;
				this.markDirty();
			}
		}

		public DrawMode DrawingMode {
			get {
				return drawMode;
			}
			set {
				drawMode = value;
				this.markDirty();
			}
		}

		public float TopBorder {
			get {
				return topBorder;
			}
			set {
				topBorder = value;
				this.markDirty();
			}
		}

		public float LeftBorder {
			get {
				return leftBorder;
			}
			set {
				leftBorder = value;
				this.markDirty();
			}
		}

		public float BottomBorder {
			get {
				return bottomBorder;
			}
			set {
				bottomBorder = value;
				this.markDirty();
			}
		}

		public float RightBorder {
			get {
				return rightBorder;
			}
			set {
				rightBorder = value;
				this.markDirty();
			}
		}

		/// <summary>
		/// Recomputed from the sprite when a rebuild is pending or the GameObject is inactive, so
		/// callers get a pivot matching the current sprite without waiting for the queued rebuild.
		/// </summary>
		public Vector2 Pivot {
			get {
				if(dirty || !this.gameObject.activeSelf) {
					UpdatePivot();
				}

				return pivot;
			}
		}

		public Sprite Sprite {
			get {
				return sprite;
			}
			set {
				sprite = value;
				this.markDirty();
			}
		}

		public Color Color {
			get {
				return color;
			}
			set {
				color = value;
				this.markDirty();
			}
		}

		/// <summary>
		/// Texture and color are reapplied every frame, so edits to the serialized color or sprite
		/// reach the renderer even when no rebuild runs.
		/// </summary>
		private void LateUpdate() {
			UpdateRendererTextureAndColor ();
		}
		
		/// <summary>
		/// The method is found by its name string, so renaming UpdateRendererIfNecessary without
		/// changing this string stops rebuilds.
		/// </summary>
		private void markDirty() {
			this.dirty = true;
			this.Invoke ("UpdateRendererIfNecessary", 0f);
		}

		public void UpdateRendererIfNecessary() {
			if(this.dirty) {
				this.updateRenderer();
			}
		}

		private void Awake() {
			// PropertyToID returns distinct IDs for the two names, so after the first Awake the
			// values differ and the lookup is not repeated.
			if(ColorID == MainTexID) {
				ColorID = Shader.PropertyToID("_Color");
				MainTexID = Shader.PropertyToID("_MainTex");
			}
			UpdatePivot();
		}

		/// <summary>
		/// Builds geometry only when a sprite exists and the MeshFilter has no mesh; this path
		/// skips correctInvalidSettings, so serialized borders and size are used as stored.
		/// </summary>
		private void Start() {
			if(this.sprite != null && this.GetComponent<MeshFilter>().sharedMesh == null) {
				this.resetCoordinates();
			}

			UpdateRendererTextureAndColor();
		}

		/// <summary>
		/// Only the size delta is applied; deltaPosition is ignored, and a zero delta queues no
		/// rebuild.
		/// </summary>
		public void Resize(Vector2 deltaSize, Vector2 deltaPosition) {
			if(deltaSize != Vector2.zero) {
				this.desiredSize += deltaSize;
				this.markDirty();
			}
		}
		
		private void UpdateRendererTextureAndColor() {
			if (myPropertyBlock == null) {
				myPropertyBlock = new MaterialPropertyBlock ();
			}
			
			// Clearing first drops the previous texture, so with no sprite the block carries only
			// the color.
			myPropertyBlock.Clear ();
			if(sprite != null) {
				myPropertyBlock.SetTexture(MainTexID, this.sprite.texture);
			}
			myPropertyBlock.SetColor(ColorID, color);
			
			GetComponent<Renderer>().SetPropertyBlock(myPropertyBlock);
		}
		
		/// <summary>
		/// Order matters: resetCoordinates reads the borders and size that correctInvalidSettings
		/// has just clamped. With no sprite nothing is rebuilt and the dirty flag stays set.
		/// </summary>
		private void updateRenderer() {
			if(this.sprite != null) {
				this.UpdateRendererTextureAndColor();

				this.correctInvalidSettings();
				this.resetCoordinates();
				this.dirty = false;
			}
		}

		private void correctInvalidSettings() {
			// Computed here, ahead of resetCoordinates, because the one-pixel clamps below need
			// the world size of a pixel.
			pixelsToUnits = this.sprite.bounds.size.x / this.sprite.rect.width;
			
			// fix border sizes to be positive
			if(bottomBorder < 0f) {
				bottomBorder = 0f;
			}
			if(leftBorder < 0f) {
				leftBorder = 0f;
			}
			if(rightBorder < 0f) {
				rightBorder = 0f;
			}
			if(topBorder < 0f) {
				topBorder = 0f;
			}

			// fix border sizes to fit within the sprites actual space of one pixel
			if(bottomBorder + topBorder + pixelsToUnits > sprite.bounds.size.y && bottomBorder + topBorder > 0) {
				float bottomRatio = bottomBorder / (bottomBorder + topBorder);
				float topRatio = topBorder / (bottomBorder + topBorder);
				
				bottomBorder = bottomRatio * (this.sprite.bounds.size.y - pixelsToUnits);
				topBorder = topRatio * (this.sprite.bounds.size.y - pixelsToUnits);
			}
			// Same proportional shrink for left and right against the sprite width.
			if(leftBorder + rightBorder + pixelsToUnits > sprite.bounds.size.x && leftBorder + rightBorder > 0) {
				float rightRatio = rightBorder / (leftBorder + rightBorder);
				float leftRatio = leftBorder / (leftBorder + rightBorder);
				
				leftBorder = leftRatio * (this.sprite.bounds.size.x - pixelsToUnits);
				rightBorder = rightRatio * (this.sprite.bounds.size.x - pixelsToUnits);
			}

			// force desired size to be at least size of sprite
			if(desiredSize.x < sprite.bounds.size.x || drawMode == DrawMode.Crop) {
				desiredSize.x = sprite.bounds.size.x;
			}
			if(desiredSize.y < sprite.bounds.size.y || drawMode == DrawMode.Crop) {
				desiredSize.y = sprite.bounds.size.y;
			}
		}
		
		private Vector2 pivot;
		private Vector2 pivotOffset;
		/// <summary>
		/// Pivot is the normalized position of the local origin within the sprite bounds: bounds
		/// centered on the origin give 0.5, bounds starting at the origin give 0. pivotOffset
		/// shifts the mesh by that fraction of desiredSize, e.g. pivot 0.5 with width 4 gives -2,
		/// so the mesh spans -2 to 2. With no sprite pivotOffset keeps its last value.
		/// </summary>
		private void UpdatePivot() {
			if (this.sprite == null) {
				this.pivot = new Vector2 (0.5f, 0.5f);
			} else {
				this.pivot = new Vector2 (
					0.5f - this.sprite.bounds.center.x / this.sprite.bounds.size.x,
					0.5f - this.sprite.bounds.center.y / this.sprite.bounds.size.y
				) ;
				
				this.pivotOffset = new Vector2 (
					pivot.x * -desiredSize.x,
					pivot.y * -desiredSize.y
				);
			}
		}
		
		/// <summary>
		/// Reused between rebuilds and handed whole to the mesh; ensureVertexCapacity and
		/// ensureIndexCapacity resize them to exact counts.
		/// </summary>
		private Vector3[] vertices;
		private Vector2[] textureCoordinates;
		private int[] indices;
		
		/// <summary>
		/// Texture U at the image's left edge, inner left border, inner right border and right
		/// edge; computeVertexRow reads these for every row.
		/// </summary>
		private float texCoordX0, texCoordX1, texCoordX2, texCoordX3;
		
		/// <summary>
		/// Kept as fields because computeVertexRow needs them for the U coordinate of a partial
		/// tile column.
		/// </summary>
		private float imageX;
		private float texWidth;
		
		private float pixelsToUnits;
		private float unitsToPixels;
		
		/// <summary>
		/// Rebuilds the whole mesh from the sprite, borders, draw mode and desiredSize. Texture
		/// coordinates are worked out in pixels and divided by the texture size, and every vertex
		/// is shifted by pivotOffset.
		/// </summary>
		private void resetCoordinates() {
			Texture2D texture = this.sprite.texture;
			
			this.texWidth = texture.width;
			float texHeight = texture.height;
			
			this.imageX = 0;
			float imageY = 0;
			float imageWidth = texWidth;
			float imageHeight = texHeight;
			
			// A packed sprite is a sub-rectangle of an atlas, so UVs start at its textureRect;
			// other packing modes are logged and then handled the same way.
			if(this.sprite.packed) {
				if(this.sprite.packingMode != SpritePackingMode.Rectangle) {
					Debug.LogError("Unsupported packing mode");
				}
				
				this.imageX = this.sprite.textureRect.x;
				imageY = this.sprite.textureRect.y;
				imageWidth = this.sprite.textureRect.width;
				imageHeight = this.sprite.textureRect.height;
			}
			
			// Example: a sprite 200 px wide with bounds width 2 gives pixelsToUnits 0.01 and
			// unitsToPixels 100.
			this.pixelsToUnits = this.sprite.bounds.size.x / this.sprite.rect.width;
			this.unitsToPixels = this.sprite.rect.width / this.sprite.bounds.size.x;
			
			UpdatePivot();
			
			// Example: imageX 0, texWidth 256 and leftBorder 0.1 at 100 px per unit put the inner
			// left edge 10 px in, so texCoordX1 = 10 / 256.
			texCoordX0 = imageX / texWidth;
			texCoordX1 = (imageX + leftBorder * unitsToPixels) / texWidth;
			texCoordX2 = (imageX + imageWidth - rightBorder * unitsToPixels) / texWidth;
			texCoordX3 = (imageX + imageWidth) / texWidth;
			
			float texCoordY0 = imageY / texHeight;
			float texCoordY1 = (imageY + bottomBorder * unitsToPixels) / texHeight;
			float texCoordY2 = (imageY + imageHeight - topBorder * unitsToPixels) / texHeight;
			float texCoordY3 = (imageY + imageHeight) / texHeight;
			
			// The borders absorb all extra size in proportion to their widths, leaving the center
			// at native size. Example: native height 1, top and bottom 0.2, desired height 3 gives
			// (3 - 1 + 0.4) / 0.4 * 0.2 = 1.2 per border, so the center stays 3 - 2.4 = 0.6.
			if(drawMode == DrawMode.StretchKeepCenter) {
				float renderedWidth = imageWidth * pixelsToUnits;
				float renderedHeight = imageHeight * pixelsToUnits;
				
				// height first
				if(topBorder + bottomBorder > 0f) {
					renderTopBorder = (desiredSize.y - renderedHeight + topBorder + bottomBorder) / (topBorder + bottomBorder) * topBorder;
					renderBottomBorder = (desiredSize.y - renderedHeight + topBorder + bottomBorder) / (topBorder + bottomBorder) * bottomBorder;
				} else {
					renderTopBorder = renderBottomBorder = 0f;
				}
				
				if(leftBorder + rightBorder > 0f) {
					renderLeftBorder = (desiredSize.x - renderedWidth + leftBorder + rightBorder) / (leftBorder + rightBorder) * leftBorder;
					renderRightBorder = (desiredSize.x - renderedWidth + leftBorder + rightBorder) / (leftBorder + rightBorder) * rightBorder;
				} else {
					renderLeftBorder = renderRightBorder = 0f;
				}
			} else {
				renderTopBorder = topBorder;
				renderBottomBorder = bottomBorder;
				renderLeftBorder = leftBorder;
				renderRightBorder = rightBorder;
			}
			
			// Grid of rows by columns: two outer lines plus one per nonzero border, so at most 4
			// by 4 vertices.
			if(drawMode == DrawMode.StretchEdges || drawMode == DrawMode.Stretch || drawMode == DrawMode.StretchKeepCenter) {
				int rowCount = 2 + (bottomBorder == 0 ? 0 : 1) + (topBorder == 0 ? 0 : 1);
				int rowWidth = 2 + (leftBorder == 0 ? 0 : 1) + (rightBorder == 0 ? 0 : 1);
				int vertexCount = rowCount * rowWidth;
				ensureVertexCapacity(vertexCount);
				
				bool stretchEdges = drawMode == DrawMode.StretchEdges;
				
				// Passing 0 extra columns and a repeat width of 1 makes the partial-tile test in
				// computeVertexRow always false, so each row holds just the edge and border
				// columns.
				this.computeVertexRow(0, texCoordY0, 0, rowWidth, 0, rowWidth, 0, 1, false);
				
				int rowIndex = 1;
				if(bottomBorder != 0) {
					this.computeVertexRow(renderBottomBorder, texCoordY1, 1, rowWidth, 0, rowWidth, 0, 1, false);
					rowIndex++;
				}
				if(topBorder != 0) {
					this.computeVertexRow(desiredSize.y - renderTopBorder, texCoordY2, rowIndex, rowWidth, 0, rowWidth, 0, 1, false);
					rowIndex++;
				}
				
				this.computeVertexRow(desiredSize.y, texCoordY3, rowIndex, rowWidth, 0, rowWidth, 0, 1, false);				
				
				// Each cell is two triangles, six indices; StretchEdges drops its single center
				// cell.
				int surfaceArea = (rowCount - 1) * (rowWidth - 1);
				if(stretchEdges) {
					surfaceArea--;
				}
				
				int indexCount = 6 * surfaceArea;
				ensureIndexCapacity(indexCount);
				
				// Row index of the center cell: 1 above a bottom border, 0 without one.
				int forcedRow = 1 - (bottomBorder == 0 ? 1 : 0);
				
				int indexOffset = 0; // row offset
				for(int i = 0; i < rowCount - 1; i++) {
					bool centreRowIsShort = i == forcedRow && stretchEdges;
					// Rows above the skipped cell pass shortRows 1 so their index offset counts
					// one cell fewer below them; the start vertex still advances a full rowWidth,
					// as every stretch row holds all its vertices.
					this.computeIndexRow(indexOffset, i, rowWidth, i > forcedRow && stretchEdges ? 1 : 0, rowWidth, centreRowIsShort);
					indexOffset += rowWidth;
				}
			} else if(drawMode == DrawMode.Tile || drawMode == DrawMode.TileEdges) {
				bool tileEdgesOnly = drawMode == DrawMode.TileEdges;
				
				int contentLength = Mathf.RoundToInt(imageHeight - (bottomBorder + topBorder) * unitsToPixels);
				int contentRows = Mathf.Max((Mathf.RoundToInt((desiredSize.y - bottomBorder - topBorder) * unitsToPixels) + contentLength - 1) / contentLength - (Mathf.RoundToInt((desiredSize.y - bottomBorder - topBorder) * unitsToPixels) == contentLength ? 1 : 0), 0);
				int rowCount = 2 + (bottomBorder == 0 ? 0 : 1) + (topBorder == 0 ? 0 : 1) + contentRows * 2 + ((Mathf.RoundToInt((desiredSize.y - bottomBorder - topBorder) * unitsToPixels) % contentLength != 0) ? 1 : 0);
				int contentWidth = Mathf.RoundToInt(imageWidth - (leftBorder + rightBorder) * unitsToPixels);
				// Subtracts one more than the row count does, so it counts only inner seams
				// between tiles, each a duplicated column pair: a 160 px span with 60 px tiles
				// gives 2 pairs and, with both borders, rowWidth 2 + 2 + 4 + 1 = 9.
				int contentWidthCount = Mathf.Max((Mathf.RoundToInt((desiredSize.x - leftBorder - rightBorder) * unitsToPixels) + contentWidth - 1) / contentWidth - (Mathf.RoundToInt((desiredSize.x - leftBorder - rightBorder) * unitsToPixels) == contentWidth ? 1 : 0) - 1, 0);
				int rowWidth = 2 + (leftBorder == 0 ? 0 : 1) + (rightBorder == 0 ? 0 : 1) + contentWidthCount * 2 + ((Mathf.RoundToInt((desiredSize.x - leftBorder - rightBorder) * unitsToPixels) % contentWidth != 0) ? 1 : 0);
				
				// Each nonzero side border gives a short row its outer and inner vertex; in
				// TileEdges every row between the border rows is short, holding only these, so no
				// center is built.
				int extraEdgeVertices = (leftBorder == 0 ? 0 : 2) + (rightBorder == 0 ? 0 : 2);
				int tileEdgeRows = tileEdgesOnly ? rowCount - (bottomBorder != 0 ? 2 : 0) - (topBorder != 0 ? 2 : 0) : 0;
				
				int vertexCount = (rowCount - tileEdgeRows) * rowWidth + tileEdgeRows * extraEdgeVertices;
				ensureVertexCapacity(vertexCount);
				
				// In TileEdges with no bottom border the bottom row is itself short; shortRows
				// counts short rows already written, which computeVertexRow needs to place later
				// rows.
				computeVertexRow(0, texCoordY0, 0, rowWidth, 0, extraEdgeVertices, contentWidthCount, contentWidth, bottomBorder == 0 && tileEdgesOnly);
				int shortRows = ((tileEdgesOnly && bottomBorder == 0) ? 1 : 0);
				
				int currentRowY = 1;
				if(bottomBorder != 0) {
					computeVertexRow(bottomBorder, texCoordY1, 1, rowWidth, shortRows, extraEdgeVertices, contentWidthCount, contentWidth, false);
					currentRowY++;
				}
				for(int i = 0; i < contentRows; i++) {
					// Each content row is a seam: two vertex rows at the same height, the first
					// ending a tile at the inner top V and the second starting the next at the
					// inner bottom V.
					computeVertexRow(bottomBorder + contentLength * i * pixelsToUnits, texCoordY2, currentRowY + i * 2, rowWidth, shortRows, extraEdgeVertices, contentWidthCount, contentWidth, tileEdgesOnly);
					if(tileEdgesOnly) shortRows++;
					computeVertexRow(bottomBorder + contentLength * i * pixelsToUnits, texCoordY1, currentRowY + i * 2 + 1, rowWidth, shortRows, extraEdgeVertices, contentWidthCount, contentWidth, tileEdgesOnly);
					if(tileEdgesOnly) shortRows++;
				}
				currentRowY += contentRows * 2;
				
				if(Mathf.RoundToInt((desiredSize.y - bottomBorder - topBorder) * unitsToPixels) % contentLength != 0) {
					// Row capping a partial tile: its V lies the remainder in pixels above the
					// inner bottom edge, e.g. 40 px into a 60 px tile.
					computeVertexRow(desiredSize.y - topBorder, (Mathf.RoundToInt((desiredSize.y - bottomBorder - topBorder) * unitsToPixels) % contentLength + imageY + bottomBorder * unitsToPixels) / texHeight, currentRowY, rowWidth, shortRows, extraEdgeVertices, contentWidthCount, contentWidth, tileEdgesOnly);
					currentRowY++;
					if(tileEdgesOnly) shortRows++;
				}
				
				if(topBorder != 0) {
					computeVertexRow(desiredSize.y - topBorder, texCoordY2, currentRowY, rowWidth, shortRows, extraEdgeVertices, contentWidthCount, contentWidth, false);
					currentRowY++;
				}
				computeVertexRow(desiredSize.y, texCoordY3, currentRowY, rowWidth, shortRows, extraEdgeVertices, contentWidthCount, contentWidth, topBorder == 0 && tileEdgesOnly);
				
				// rowCount2 is contentRows plus one for a partial tile; shortRowsLastTime, the
				// number of index loop passes, is contentRows with a partial tile and contentRows
				// + 1 without.
				int rowCount2 = contentRows + (Mathf.RoundToInt((desiredSize.y - bottomBorder - topBorder) * unitsToPixels) % contentLength != 0 ? 1 : 0);
				int shortRowsLastTime = contentRows + (contentRows == rowCount2 ? 1 : 0);
				
				// Cells per full row: one per border plus the tile and partial columns, e.g. 5 for
				// the 9-vertex row above.
				int rowWidth2 = (leftBorder == 0 ? 0 : 1) + (rightBorder == 0 ? 0 : 1) + 1 + contentWidthCount;
				
				int extraEdgeVertices2 = (leftBorder == 0 ? 0 : 1) + (rightBorder == 0 ? 0 : 1);
				
				// TileEdges adds one cell per side border for each short row on top of the full
				// rows.
				int surfaceArea = (rowCount - (tileEdgesOnly ? tileEdgeRows : rowCount2) - ((tileEdgesOnly && bottomBorder == 0 && topBorder == 0) ? 0 : 1) - ((tileEdgesOnly && bottomBorder != 0 && topBorder != 0) ? 1 : 0)) * rowWidth2 + (tileEdgesOnly ? Mathf.Max(shortRowsLastTime, rowCount2) : 0) * extraEdgeVertices2;
				
				int indexCount = 6 * surfaceArea;
				ensureIndexCapacity(indexCount);
				
				// The index pass restarts the short-row count; indexOffset here is the start
				// vertex of the current row, advanced by a full or short row width for each vertex
				// row written above.
				shortRows = 0;
				
				int indexOffset = 0;
				int currentRow = 0;
				if(bottomBorder != 0) {
					computeIndexRow(indexOffset, 0, rowWidth, 0, extraEdgeVertices, tileEdgesOnly && bottomBorder == 0, false, shortRowsLastTime > 0);
					currentRow = 1;
					indexOffset += rowWidth;
				}
				
				// Each pass indexes one content row, then advances two vertex rows, skipping the
				// zero-height gap inside a seam pair.
				for(int i = 0; i < shortRowsLastTime; i++) {
					bool tileEdgeShortRow = tileEdgesOnly && (i > 0 || bottomBorder == 0);
					bool shortNextRow = !(i + 1 == shortRowsLastTime && !(shortRowsLastTime == contentRows));
					computeIndexRow(indexOffset, currentRow + i, rowWidth, shortRows, extraEdgeVertices, tileEdgesOnly, tileEdgeShortRow, shortNextRow);
					if(tileEdgeShortRow) indexOffset += extraEdgeVertices;
					else indexOffset += rowWidth;
					
					if(tileEdgesOnly) {
						indexOffset += extraEdgeVertices;
						shortRows++;
					} else indexOffset += rowWidth;
				}
				currentRow += shortRowsLastTime;
				
				// With no partial tile the loop already ran once more than contentRows, so the
				// start vertex steps back one vertex row; with a partial tile its row is indexed
				// here.
				if(shortRowsLastTime != contentRows) {
					if(tileEdgesOnly) indexOffset -= extraEdgeVertices;
					else indexOffset -= rowWidth;
				} else {
					bool tileEdgeShortRow = tileEdgesOnly && shortRowsLastTime > 0;
					computeIndexRow(indexOffset, currentRow, rowWidth, shortRows, extraEdgeVertices, tileEdgesOnly, tileEdgeShortRow, true);
					currentRow++;
					if(tileEdgeShortRow) indexOffset += extraEdgeVertices;
					else indexOffset += rowWidth;
					
					if(tileEdgesOnly) {
						indexOffset += extraEdgeVertices;
						shortRows++;
					} else indexOffset += rowWidth;
				}
				
				// Top border cells always use full rows of vertices.
				if(topBorder != 0) {
					computeIndexRow(indexOffset, currentRow, rowWidth, shortRows, extraEdgeVertices, false, false, false);
				}
			} else {
				// Crop: one quad showing only the sprite's center region at native size, with UVs
				// from the inner border coordinates and the same triangle order makeRectIndices
				// uses.
				this.ensureVertexCapacity(4);
				this.ensureIndexCapacity(6);
				
				vertices[0].x = leftBorder + pivotOffset.x;
				vertices[0].y = bottomBorder + pivotOffset.y;
				textureCoordinates[0].x = texCoordX1;
				textureCoordinates[0].y = texCoordY1;
				
				vertices[1].x = leftBorder + pivotOffset.x;
				vertices[1].y = imageHeight * pixelsToUnits - topBorder + pivotOffset.y;
				textureCoordinates[1].x = texCoordX1;
				textureCoordinates[1].y = texCoordY2;
				
				vertices[2].x = imageWidth * pixelsToUnits - rightBorder + pivotOffset.x;
				vertices[2].y = bottomBorder + pivotOffset.y;
				textureCoordinates[2].x = texCoordX2;
				textureCoordinates[2].y = texCoordY1;
				
				vertices[3].x = imageWidth * pixelsToUnits - rightBorder + pivotOffset.x;
				vertices[3].y = imageHeight * pixelsToUnits - topBorder + pivotOffset.y;
				textureCoordinates[3].x = texCoordX2;
				textureCoordinates[3].y = texCoordY2;
				
				indices[0] = 0;
				indices[1] = 1;
				indices[2] = 2;
				indices[3] = 2;
				indices[4] = 1;
				indices[5] = 3;
			}
			
			// Created once and reused; DontSave keeps the generated mesh out of saved scenes and
			// assets.
			if(this.mesh == null) {
				this.mesh = new Mesh();
				this.mesh.hideFlags = HideFlags.DontSave;
			}
			
			this.mesh.name = "Generated Nine Point Mesh (" + vertices.Length + " verts)";
			
			// Clearing before assigning keeps old triangles from referring to vertices that no
			// longer exist when the count shrinks.
			this.mesh.Clear();
			this.mesh.vertices = vertices;
			// Tint comes from the property block, not vertex colors.
			this.mesh.colors = null;
			this.mesh.uv = textureCoordinates;
			this.mesh.triangles = indices;
			
			GetComponent<MeshFilter>().mesh = mesh;
		}
		
		/// <summary>
		/// Resized to the exact count, not just grown, because the whole array becomes the mesh and
		/// extra entries would add stray vertices; UVs are resized alongside so both stay the same
		/// length.
		/// </summary>
		private void ensureVertexCapacity(int newVertexSize) {
			if(this.vertices == null || newVertexSize != this.vertices.Length) {
				this.vertices = new Vector3[newVertexSize];
				this.textureCoordinates = new Vector2[newVertexSize];
			}
		}
		
		/// <summary>
		/// Exact length for the same reason: every entry of the array becomes a triangle index.
		/// </summary>
		private void ensureIndexCapacity(int indexCount) {
			if(this.indices == null || indexCount != this.indices.Length) {
				this.indices = new int[indexCount];
			}
		}
		
		/// <summary>
		/// Writes the cells between one vertex row and the next. The index-buffer offset counts
		/// cells in earlier rows: longRowElements per full row and shortRowElements, one per side
		/// border, per short row. A short row writes only its border cells; lastShortToo and
		/// nextShortToo choose the short stride to the vertex above for the left and right border
		/// cells.
		/// </summary>
		private void computeIndexRow(int vertexOffset, int rowIndex, int rowWidth, int shortRows, int shortRowWidth, bool isShort, bool lastShortToo = false, bool nextShortToo = false) {
			int shortRowElements = ((leftBorder == 0 ? 0 : 1) + (rightBorder == 0 ? 0 : 1));
			// Example: a 9-vertex row with both borders has (9 - 2) / 2 + 2 = 5 cells.
			int longRowElements = (rowWidth - shortRowElements) / 2 + shortRowElements;
			
			int indexOffset = ((rowIndex - shortRows) * longRowElements + shortRows * shortRowElements) * 6;

			int realRowWidth = isShort && lastShortToo ? shortRowWidth : rowWidth;

			if(leftBorder != 0) {
				makeRectIndices(realRowWidth, vertexOffset, indexOffset);
				indexOffset += 6;
				vertexOffset++;
			}
			
			if(!isShort) {
				int longRowMiddleWidth = rowWidth - 1 - shortRowElements;
				// Middle cells pair vertices two apart, since tile seams duplicate each inner
				// column.
				for(int i = 0; i < longRowMiddleWidth; i += 2) {
					makeRectIndices(realRowWidth, vertexOffset, indexOffset);
					vertexOffset += 2;
					indexOffset += 6;
				}
				// An odd middle width means no partial column, so the start steps back onto the
				// right border's inner vertex. Example: 6 vertices with both borders give middle
				// width 3, cells at 1 and 3, then the start moves from 5 to 4.
				if(longRowMiddleWidth % 2 == 1) {
					vertexOffset--;
				}
			} else {
				if(!lastShortToo)
					vertexOffset += rowWidth - 1 - shortRowElements;
				else if(leftBorder != 0)
					vertexOffset++;
				
				if(!nextShortToo)
					realRowWidth = rowWidth;
				else realRowWidth = shortRowWidth;
			}
			
			if(rightBorder != 0) {
				makeRectIndices(realRowWidth, vertexOffset, indexOffset);
			}
		}
		
		/// <summary>
		/// Builds a quad from triangles (v, v+w, v+1) and (v+1, v+w, v+w+1), where w is the stride
		/// from a vertex to the one above it.
		/// </summary>
		private void makeRectIndices(int rowWidth, int vertexOffset, int indexOffset) {
			indices[indexOffset] = vertexOffset;
			indices[indexOffset + 1] = vertexOffset + rowWidth;
			indices[indexOffset + 2] = vertexOffset + 1;
			
			indices[indexOffset + 3] = indices[indexOffset + 2];
			indices[indexOffset + 4] = indices[indexOffset + 1];
			indices[indexOffset + 5] = vertexOffset + rowWidth + 1;
		}
		
		/// <summary>
		/// Writes one row of vertices at height rowY with V texY, left to right, after earlier
		/// short rows that hold shortRowWidth vertices each. A short row writes only the vertices
		/// of nonzero side borders; a full row also writes the seam pairs and, when the span is not
		/// a whole number of tiles, a partial-tile column.
		/// </summary>
		private void computeVertexRow(float rowY, float texY, int rowIndex, int rowWidth, int shortRows, int shortRowWidth, int extraVertexColumns, int repeatWidth, bool isShort) {
			int rowOffset = rowWidth * (rowIndex - shortRows) + shortRows * shortRowWidth;
			
			if(leftBorder != 0 || !isShort) {
				vertices[rowOffset].x = 0 + pivotOffset.x;
				vertices[rowOffset].y = rowY + pivotOffset.y;
				textureCoordinates[rowOffset].x = texCoordX0;
				textureCoordinates[rowOffset].y = texY;
				
				rowOffset++;
			}
			
			if(leftBorder != 0) {
				vertices[rowOffset].x = renderLeftBorder + pivotOffset.x;
				vertices[rowOffset].y = rowY + pivotOffset.y;
				textureCoordinates[rowOffset].x = texCoordX1;
				textureCoordinates[rowOffset].y = texY;
				
				rowOffset++;
			}
			
			if(!isShort) {
				for(int i = 0; i < extraVertexColumns; i++) {
					// Each seam is two vertices at one x: the first ends a tile at the inner right
					// U, the second starts the next at the inner left U.
					vertices[rowOffset].x = renderLeftBorder + repeatWidth * (i + 1) * pixelsToUnits + pivotOffset.x;
					vertices[rowOffset].y = rowY + pivotOffset.y;
					textureCoordinates[rowOffset].x = texCoordX2;
					textureCoordinates[rowOffset].y = texY;
					
					rowOffset++;
					
					vertices[rowOffset].x = renderLeftBorder + repeatWidth * (i + 1) * pixelsToUnits + pivotOffset.x;
					vertices[rowOffset].y = rowY + pivotOffset.y;
					textureCoordinates[rowOffset].x = texCoordX1;
					textureCoordinates[rowOffset].y = texY;
					
					rowOffset++;
				}
				
				if(Mathf.RoundToInt((desiredSize.x - renderLeftBorder - renderRightBorder) * unitsToPixels) % repeatWidth != 0) {
					vertices[rowOffset].x = desiredSize.x - renderRightBorder + pivotOffset.x;
					vertices[rowOffset].y = rowY + pivotOffset.y;
					// U reaches the remainder in pixels past the inner left edge, matching the
					// partial tile's width.
					textureCoordinates[rowOffset].x = (Mathf.RoundToInt((desiredSize.x - renderLeftBorder - renderRightBorder) * unitsToPixels) % repeatWidth + imageX + renderLeftBorder * unitsToPixels) / texWidth;
					textureCoordinates[rowOffset].y = texY;
					
					rowOffset++;
				}
			}
			
			if(rightBorder != 0) {
				vertices[rowOffset].x = desiredSize.x - renderRightBorder + pivotOffset.x;
				vertices[rowOffset].y = rowY + pivotOffset.y;
				textureCoordinates[rowOffset].x = texCoordX2;
				textureCoordinates[rowOffset].y = texY;
				
				rowOffset++;
			}
			
			if(rightBorder != 0 || !isShort) {
				vertices[rowOffset].x = desiredSize.x + pivotOffset.x;
				vertices[rowOffset].y = rowY + pivotOffset.y;
				textureCoordinates[rowOffset].x = texCoordX3;
				textureCoordinates[rowOffset].y = texY;
			}
		}

		/// <summary>
		/// Outlines desiredSize in local space with the same pivotOffset as the mesh.
		/// </summary>
		public void OnDrawGizmosSelected() {
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawWireCube(new Vector3(desiredSize.x * 0.5f + pivotOffset.x, desiredSize.y * 0.5f + pivotOffset.y, 0f), new Vector3(desiredSize.x, desiredSize.y));
		}
	}
}
