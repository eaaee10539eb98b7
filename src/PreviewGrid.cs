/*
 * A map cell that shows a child highlight effect, tells a path finder whether it can be walked,
 * and turns clicks into grid callbacks. Start caches the cell's position and spawns the effect
 * object hidden; LitSwitch and FXGridState later show or hide it and set its state. OnMouseDown
 * sets a static flag and OnMouseUp hands this cell to the input handler. LateUpdate runs when
 * selected is true and no action button was clicked: it checks the current move or skill rules and
 * calls the controller's grid callback with this cell or a nearby size-3 unit's cell.
 */
using UnityEngine;

public class PreviewGrid : MonoBehaviour, IPathNode<PreviewGrid>
{
    public enum FXState
    {
        Inactive = 0,
        MoveCell,
        SkillCell,
        EffectCell
    };

    private FXPreviewGrid fxGrid;
	public  bool CanPass = true;
	public  bool isActive = false;
	public  Vector3 positionCache;
	public  float rawHeight = 1f;	//in game map data
	public Point  pos = new Point();

    /// <summary>
    /// The getter asks the map container for the height at pos, while the setter only stores
    /// rawHeight, which the getter never reads.
    /// </summary>
    public float Height
    {
        get
        {
            return MapPreviewContainer.GetInstance().GetGridHeight(pos);
        }
        set
        {
            rawHeight = value;
        }
    }

	/// <summary>
	/// isActive is updated even when fxGrid is null, for example before Start has run.
	/// </summary>
	public void LitSwitch(bool isOn)
	{
		this.isActive = isOn;
        if(fxGrid != null)
        {
            this.fxGrid.gameObject.SetActive(isOn);
			this.fxGrid.State = (isOn ? FXState.MoveCell : FXState.Inactive);
        }
	}
	
	public void UpdateFXGridPos()
	{
		if(fxGrid != null)
		{
			// The effect is placed at the map height, not at the cell's cached y, so it sits on
			// the terrain.
			this.fxGrid.transform.position =  new Vector3(positionCache.x,Height,positionCache.z);
		}
	}

    public FXState FXGridState
    {
        get {
            // An unlit cell always reports Inactive, whatever state the effect object still holds.
            return isActive ? this.fxGrid.State : FXState.Inactive;
        }
        set {
            // LitSwitch first sets MoveCell when turning the effect on, so value must be assigned
            // after it; SkillCell would otherwise end up as MoveCell.
            this.LitSwitch(value != FXState.Inactive);
            this.fxGrid.State = value;
        }
    }
	// Use this for initialization
	void Start () {
		positionCache = transform.position;
        // The effect is spawned 0.05 above the map height, made a child of this cell and kept
        // hidden until LitSwitch turns it on.
        GameObject fxObj = GameObject.Instantiate(ScenePreviewController.GetInstance().GetVFXPrefab("FX/FX_Grid"), new Vector3(positionCache.x,Height + 0.05f,positionCache.z),transform.rotation) as GameObject;
        fxObj.transform.parent = this.transform;
        fxGrid = fxObj.GetComponent<FXPreviewGrid>();
        fxObj.SetActive(false);
    }
	public bool IsWalkable(PreviewGrid inContext) {
		return CanPass;
	}
    private float DragSigma;
    // Update is called once per frame
    void Update()
    {
		if(dragOffsetValue > 0)
		{
			// The value falls by 92% per second plus a fixed 1 per frame: from 10 with a deltaTime
			// of 0.1 it becomes 10 - (0.92 + 1) = 8.08, and it is set to 0 once it reaches zero or
			// less.
			dragOffsetValue -= dragOffsetValue * Time.deltaTime * 0.92f + 1f;
		}
		else
		{
			dragOffsetValue = 0f;
		}
    }

    private Vector3 screenPoint;
    private Vector3 offset;
	private float x,y;
	public bool selected = false;
	float dragOffsetValue = 0f;

    bool isDrag = false;

	static public bool fireGridClick = false;
    void LateUpdate()
    {
		Point effectExtraPos = new Point(-1,-1);
        if (selected && ActionButton.actionButtonClicked == false)
        {
            selected = false;
            GameState state = ScenePreviewController.GetInstance().gameState;
            if (state.CurrentAction == GameState.Actions.Move)
            {
				// A move onto a cell that already holds a unit stops here without a callback.
				if (ScenePreviewController.GetInstance().GetUnit(pos.X, pos.Y) != null)
					return;
            }
            else if (state.CurrentAction == GameState.Actions.Skill)
            {
                bool patternFound = false;
                Unit unit = ScenePreviewController.GetInstance().GetUnit(pos);

                //if no unit found , check if there is a prop
                if (unit == null)
                    unit = ScenePreviewController.GetInstance().GetProp(pos);


                if (unit != null)
                    patternFound = true;
                else
                {
                    //Gianthor Boss pattern
                    for (int i = -1; i <= 1; i++)
                    {
                        for (int j = -1; j <= 1; j++)
                        {
							if(MapPreviewContainer.GetInstance().IsValidGridPos(pos.X + i,pos.Y + j)) // add out boundary check
							{
								Unit attackPatternTarget = ScenePreviewController.GetInstance().GetUnit(pos.X + i, pos.Y + j);
								if (attackPatternTarget != null && attackPatternTarget.size == 3)
								{
									patternFound = true;
									effectExtraPos = new Point(pos.X + i,pos.Y + j);
								}
							}
                        }
                    }
                }

                Skill skill = state.CurrentSkill.skill;
                // A summon needs an empty target, so any unit, prop or size-3 neighbour stops it;
                // other skills with the Standard pattern need a target.
                if (skill.skillType == Skill.Type.Summon)
                {
                    if (patternFound)
                    {
                        Debug.LogWarning("!");
                        return;
                    }
                }
                else
                {
                    if (!patternFound && skill.Pattern == SkillPattern.Standard)
                    {
                        Debug.LogWarning("!");
                        return;
                    }
                }
            }

            // When a size-3 unit was found nearby, the callback gets that unit's cell instead of
            // the clicked cell.
            if (effectExtraPos.X != -1 && effectExtraPos.Y != -1) // find the big boss to attack
            {
				if(isActive)
					ScenePreviewController.GetInstance().CallGridCallback(effectExtraPos.X,effectExtraPos.Y);
            }
            else
			{
				if(isActive)
                	ScenePreviewController.GetInstance().CallGridCallback(pos.X, pos.Y);
			}
        }

        // The early returns above skip this reset, so actionButtonClicked stays set in those
        // cases.
        selected = false;
        ActionButton.actionButtonClicked = false;
    }

    void OnMouseDown()
    {
        // The flag is static, so a press on any grid cell lets a later release on this cell count
        // as a click.
        fireGridClick = true;
    }

    void OnMouseUp()
    {
        if(fireGridClick)
        {
            StagePreviewInputHandler.GetInstance().CellClicked(this);
        }
    }
}
