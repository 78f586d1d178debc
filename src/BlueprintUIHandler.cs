/*
 * Lets the user paint a ship blueprint on a grid of clickable cells and keeps that grid sized
 * around the drawing. Number keys pick a module type, left-click writes it into both the clicked
 * EditorCell and m_editGrid.grid, right-click clears a cell, and scrolling or dragging from empty
 * space zooms and moves the camera. After each left-click CheckBuffer grows the grid so a blank
 * row or column always borders the drawing. Cells address the grid by flat index, so every resize
 * is followed by RecreateEverything. On quit TrimShip shrinks the grid back to the occupied
 * bounding box.
 */
using UnityEngine;
using System.Collections.Generic;
using Data;
using ShipBuilding.Modules;

public class BlueprintUIHandler : MonoBehaviour{
	#region SerializedFields
	[SerializeField] private EditorCell m_emptyShell;
	[SerializeField] private Blueprint m_editGrid;
	#endregion

	#region PrivateFields
	private Camera m_camera;
	private bool m_dragging;
	private Vector3 m_previousMousePosition = new Vector3();
	private List<EditorCell> m_cells = new List<EditorCell>();
	/// <summary>
	/// Current brush; when it is Empty, left-clicks erase.
	/// </summary>
	private ModuleTypes m_selectedFlags;
	/// <summary>
	/// Number of occupied cells, shown in the Size box; RecreateEverything recounts it from the
	/// grid and clicks adjust it in between.
	/// </summary>
	private int m_count;
	#endregion

	#region Functions

	private void Start() {
		m_camera = Camera.main;

		CheckBuffer();
		// CheckBuffer only rebuilds the cells when it resizes, so this unconditional call makes
		// sure the cells exist at startup.
		RecreateEverything();
	}

	private void Update() {

        UpdateToggles();


		// The branches are exclusive, so in a frame with scroll input no click or drag is handled.
		// Positive scroll shrinks orthographicSize, which zooms in.
		if (Input.GetAxis("Mouse ScrollWheel") != 0) {
			m_camera.orthographicSize -= Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * 150;
		}

		else if (Input.GetMouseButtonDown(0)) {
			m_previousMousePosition = Input.mousePosition;

			//This is a left-click event, so we are putting in our ship data.

			//Find out what cell we clicked on
			RaycastHit2D hit = Physics2D.Raycast(m_camera.ScreenToWorldPoint(m_previousMousePosition), Vector2.zero);
			//if we clicked on a ship square, then process it
			if (hit.collider != null) {
				EditorCell clickedCell = hit.collider.GetComponent<EditorCell>();
				ModuleTypes oldType = m_editGrid.grid[clickedCell.pos];
				// The count changes only when a cell goes from empty to filled or back; swapping
				// one type for another leaves it unchanged.
				if(oldType == ModuleTypes.Empty && m_selectedFlags != ModuleTypes.Empty) {
					m_count++;
				}
				else if(oldType != ModuleTypes.Empty && m_selectedFlags == ModuleTypes.Empty) {
					m_count--;
				}
				clickedCell.cell = m_selectedFlags;
				m_editGrid.grid[clickedCell.pos] = clickedCell.cell;
				// Painting may have reached an edge, so the margin is checked straight away.
				CheckBuffer();

			}

			else{
				//We started this drag event outside of a ship, we should be moving the 
				//camera around
				m_dragging = true;
			}
		}

		else if (Input.GetMouseButtonDown(1)) {

			RaycastHit2D hit = Physics2D.Raycast(m_camera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
			if (hit.collider != null) {
				EditorCell clickedCell = hit.collider.GetComponent<EditorCell>();
				// Erasing never calls CheckBuffer, so the grid does not shrink until TrimShip
				// runs.
				if (clickedCell.cell != ModuleTypes.Empty)
				{
					m_count --;
				}
				clickedCell.cell = ModuleTypes.Empty;
				m_editGrid.grid[clickedCell.pos] = clickedCell.cell;
			}
		}

		else if (Input.GetMouseButton(0) && m_dragging) {

			// The camera moves opposite to the mouse at 0.02 world units per pixel, so the view
			// follows the drag; for example, a 50 pixel move to the right shifts the camera 1 unit
			// left.
			m_camera.transform.position +=(m_previousMousePosition-Input.mousePosition)*0.02f;
			m_previousMousePosition = Input.mousePosition;
		}

		else if (Input.GetMouseButtonUp(0)) {
			//We stopped dragging. We aren't doing anyting anymore
			m_dragging = false;
		}
	}

	/// <summary>
	/// Each key toggles its selection, and pressing it again while that selection is active resets
	/// to Empty. Keys 4 and 5 select two flags at once, and their equality test compares the whole
	/// combined value.
	/// </summary>
	public void UpdateToggles() {
		if (Input.GetKeyDown(KeyCode.Alpha1)) {
			if(m_selectedFlags == ModuleTypes.Internal){
				m_selectedFlags = ModuleTypes.Empty;
			}
			else{
				m_selectedFlags = ModuleTypes.Internal;
			}

		}

		if (Input.GetKeyDown(KeyCode.Alpha2)) {
			if(m_selectedFlags == ModuleTypes.External){
				m_selectedFlags = ModuleTypes.Empty;
			}else{
				m_selectedFlags = ModuleTypes.External;
			}

		}
		if (Input.GetKeyDown(KeyCode.Alpha3)) {
			if(m_selectedFlags == ModuleTypes.Engine){
				m_selectedFlags = ModuleTypes.Empty;
			}else{
				m_selectedFlags = ModuleTypes.Engine;
			}

		}

		if (Input.GetKeyDown(KeyCode.Alpha4)) {
			ModuleTypes comboType = ModuleTypes.External;
			comboType = comboType | ModuleTypes.Internal;
			if(m_selectedFlags == comboType){
                m_selectedFlags = ModuleTypes.Empty;
			}else{
				m_selectedFlags = comboType;
			}

		}

		if (Input.GetKeyDown(KeyCode.Alpha5)) {
			ModuleTypes comboType = ModuleTypes.Internal;
			comboType = comboType | ModuleTypes.Engine;
			if(m_selectedFlags == comboType){
				m_selectedFlags = ModuleTypes.Empty;
			}else{
				m_selectedFlags = comboType;
			}

		}
	}
	//Because of the way we made our blueprint editor, we need to lazily look for
	// unused row/column space when we save the ship.
	public void TrimShip(){
		// Any occupied cell lowers minX below this start value. If no cell is occupied, the min
		// values stay above the max values and the method returns with the grid unchanged.
		int minX = 99999;
		int maxX = 0;
		
		int minY = 99999;
		int maxY = 0;
		
		for(int x =0; x < m_editGrid.width; x++){
			for(int y =0; y < m_editGrid.height; y ++){
				if(m_editGrid.grid[x + m_editGrid.width * y] > 0){
					if(x > maxX){
						maxX = x;
					}
					if(y > maxY){
						maxY = y;
					}
					if(x < minX){
						minX = x;
					}
					if(y < minY){
						minY = y;
					}
				}
			}
		}

		if(minX > maxX || minY > maxY){
			return;
		}

		ModuleTypes[] oldGrid = m_editGrid.grid;
		int oldHeight = m_editGrid.height;
		int oldWidth = m_editGrid.width;
		// This simplifies to maxX - minX + 1; for example, width 10 with content in columns 2 to 5
		// gives 4.
		int newWidth = m_editGrid.width - minX-(m_editGrid.width - maxX) + 1;
		int newHeight = m_editGrid.height - minY -(m_editGrid.height - maxY) +1;
		
		m_editGrid.grid = new ModuleTypes[newWidth * newHeight];
		m_editGrid.width = newWidth;
		m_editGrid.height = newHeight;
	
		// Copies the old bounding box into the new array, shifting each cell by (-minX, -minY).
		for(int y = minY; y < oldHeight; y ++){
			if(y < newHeight+minY){
				for(int x = minX; x < oldWidth; x++){
					if(x < newWidth+minX){
						int tposx = x - minX;
						int tposy = y - minY;
						
						m_editGrid.grid[tposx + tposy * newWidth] = oldGrid[x + y * oldWidth];
					}
				}
			}
		}
	}

	public void CheckBuffer(){
		// Same bounds scan as TrimShip, where any value above zero counts as occupied.
		int minX = 99999;
		int maxX = 0;
		
		int minY = 99999;
		int maxY = 0;
		
		for(int x =0; x < m_editGrid.width; x++){
			for(int y =0; y < m_editGrid.height; y ++){
				if(m_editGrid.grid[x + m_editGrid.width * y] > 0){
					if(x > maxX){
						maxX = x;
					}
					if(y > maxY){
						maxY = y;
					}
					if(x < minX){
						minX = x;
					}
					if(y < minY){
						minY = y;
					}

				}
			}
		}
		int newWidth = m_editGrid.width;
		int newHeight = m_editGrid.height;

		bool shiftColumnsRight = false;
		bool shiftRowsUp = false;

		// Content touching the far edge adds a column or row after it. On an all-empty grid the
		// max values stay 0, so a grid one cell wide or high still grows here.
		if(maxX == m_editGrid.width -1){
			newWidth +=1;
		}

		if(maxY == m_editGrid.height -1){
			newHeight +=1;
		}
		
		
		// Content touching the origin edge adds a column or row before it and shifts everything by
		// one so index 0 stays blank. For example, width 3 with content in columns 0 and 2 becomes
		// width 5 with content in columns 1 and 3.
		if(minX == 0){
			newWidth +=1;
			shiftColumnsRight = true;
		}
		
		if(minY == 0){
			newHeight +=1; 
			shiftRowsUp = true;
		}

		if(newWidth > m_editGrid.width || newHeight > m_editGrid.height){
			ModuleTypes[] oldGrid = m_editGrid.grid;
			int oldWidth = m_editGrid.width;
			int oldHeight = m_editGrid.height;
			m_editGrid.width = newWidth;
			m_editGrid.height = newHeight;
			
			m_editGrid.grid = new ModuleTypes[newWidth*newHeight];
			for (int y = 0; y < oldHeight; y++) {
				if(y < newHeight){
					for(int x = 0; x < oldWidth; x++){
						if(x < newWidth){
							int tposx = x;
							int tposy = y;

							//If we are preserving our origin, then we need to "push" all the columns/rows to the right
							//one space.
							if(shiftRowsUp){
								tposy++;
							}
							if(shiftColumnsRight){
								tposx ++;
							}
							// The target index uses newWidth and the source uses oldWidth; both
							// are row-major x + y * width.
							m_editGrid.grid[tposx + tposy * newWidth] = oldGrid[x + y * oldWidth];
						}
					}
				}
			}

			//Rebuilding every cell is inefficient, but keeps the cell indices in step with the grid.
			RecreateEverything();

		}		
	}

	private void OnApplicationQuit()
	{
		TrimShip();
	}

	public void RecreateEverything() {
		// Destroys every existing cell object, then spawns one per grid slot spaced 1.3 world
		// units apart. Each cell is given its flat grid index so clicks can write back into
		// m_editGrid.grid.
		m_count = 0;
		for (int i = 0; i < m_cells.Count; i++) {
			Destroy(m_cells[i].gameObject);
		}
		m_cells.Clear();

        float multiplier = 1.3f;
		for (int x = 0; x < m_editGrid.width; x++) {
			for (int y = 0; y < m_editGrid.height; y++) {
                EditorCell newEditorCell = Instantiate(m_emptyShell, new Vector3(x * multiplier, y * multiplier, 0), new Quaternion()) as EditorCell;
                ModuleTypes moduleType = m_editGrid.grid[x + m_editGrid.width * y];
				newEditorCell.cell = moduleType;
                newEditorCell.pos = x + m_editGrid.width * y;
                m_cells.Add(newEditorCell);
                if (moduleType != ModuleTypes.Empty)
                {
					m_count++;
                }
			}
		}
	}

    private void OnGUI()
    {
		GUI.Box(new Rect(0, 0, Screen.width, Screen.height*0.07f), "1 = " + ModuleTypes.Internal.ToString() +
            " 2 = " + ModuleTypes.External.ToString() +
            " 3 = " + ModuleTypes.Engine.ToString() +
            " 4 = " + ModuleTypes.Internal.ToString() + "/" + ModuleTypes.External.ToString() +
            " 5 = " + ModuleTypes.Internal.ToString() + "/" + ModuleTypes.Engine.ToString());
        GUI.Box(new Rect(0, Screen.height * 0.07f, 130, 50), "Selected:\r\n " + m_selectedFlags.ToString());
        GUI.Box(new Rect(0, 260, 130, 50), "Size: " + m_count);
    }

	#endregion
}
