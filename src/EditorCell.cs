/*
 * Represents one square of the blueprint editor: it stores a module type and a flat grid index,
 * and at Start spawns a ShipCell child that draws that type.
 */
using UnityEngine;

using ShipBuilding.Modules;

public class EditorCell : MonoBehaviour {
	#region SerializedFields
	[SerializeField] private ShipCell m_shipCellPrefab;

	#endregion

	#region PrivateFields
	private SpriteRenderer m_renderer;
	private ModuleTypes m_shellType;
	private int m_pos;
	private ShipCell m_shipCell;
	#endregion

	#region Code

	private void Start()
    {
        // The child sits one unit lower on z. Its collider is disabled so that only this object's
        // collider answers the editor's raycasts.
        var shipBuildCell = Instantiate(m_shipCellPrefab, transform.position + new Vector3(0, 0, -1), new Quaternion()) as ShipBuildCell;
        shipBuildCell.gameObject.GetComponent<Collider2D>().enabled = false;
        shipBuildCell.gameObject.transform.parent = this.gameObject.transform;
        shipBuildCell.SetModuleFlags(m_shellType);
		shipBuildCell.ForceRenderersOn();
        m_shipCell = shipBuildCell;
	}
	
	// Update is called once per frame
	void Update () {
	}
	#endregion

	#region Properties
	public SpriteRenderer spriteRenderer{
		get{
			if (m_renderer == null) {
				m_renderer = gameObject.GetComponent<SpriteRenderer>();
			}
			return m_renderer;
		}
	}

	public ModuleTypes cell {
		get 
		{ 
			return m_shellType;
		}
		// Before Start runs, m_shipCell is unset and the value is only stored; Start then applies
		// it to the new ship cell.
		set { 
			m_shellType = value;
			if (m_shipCell) {
                m_shipCell.SetModuleFlags(value);
			}
		}
	}

	public int pos {
		get {
			return m_pos;
		}
		set {
			m_pos = value;
		}
	}
	#endregion
}
