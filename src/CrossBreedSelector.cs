/*
 * Builds and scrolls a looping row of plant boxes on a rope, and gives falling seeds their rails,
 * the bottle receiver and a seed pool. Setup shuffles the unlocked blueprints, lays out up to five
 * boxes and picks the cross-breed partner. Tick then forwards the held pan to the rope. It also
 * moves the box that slides past one end to the other end with the next blueprint. Touches are
 * accepted one at a time and only after OnIntroEnd.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrossBreedSelector : UpdateManagedBehaviour, ISetuppable, ITickable, ITouchReceiver
{
	public const float BOX_DISTANCE = 5f;

	[Header("Refs")]
	public GameObject selectorBoxPrefab;

	public GameObject seedPrefab;

	public Transform selectorBoxParent;

	public CrossBreedSelectorRope rope;

	public Transform seedTarget;

	public BoxCollider[] railColliders;

	public CrossBreedSeedReceiver seedBottleReceiver;

	public OnCollisionPlayAnimation bottleTapAnimation;

	public ChartPoseMeshHub plantPoses;

	private PanState _panState;

	private Vector3 _leftLoopPosition;

	private Vector3 _rightLoopPosition;

	private int _leftLoopInt;

	private int _rightLoopInt;

	private float _speed;

	private ReusePool<CrossBreedSeed> _seedPool;

	private float LOOP_DISTANCE = 19f;

	private int BOXES_COUNT = 5;

	private int INTRO_SCROLL_BOXES = 10;

	[Header("Intro")]
	private bool _doingIntro = true;

	public float introDelay = 1f;

	public List<PlantBlueprint> _blueprints = new List<PlantBlueprint>();

	private List<CrossBreedSelectorBox> _selectorBoxes = new List<CrossBreedSelectorBox>();

	public void Setup()
	{
		_blueprints = GameManager.Instance.plantManager.GetBlueprintsOfUnlockedPlants();
		_blueprints.Shuffle();
		int boxCount = Mathf.Min(_blueprints.Count, BOXES_COUNT);
		float rowOffset = 0f;
		float boxSpacing = BOX_DISTANCE;
		// Few boxes get wider spacing and a shift: one box uses spacing 9 and offset 5.4, two use
		// 7 and 2.1, three keep 5 with offset 0.25.
		if (boxCount <= 2)
		{
			boxSpacing += (boxCount != 1) ? 2 : 4;
			rowOffset = boxSpacing * ((boxCount != 1) ? 0.3f : 0.6f);
		}
		else if (boxCount == 3)
		{
			rowOffset = 0.25f;
		}
		CrossBreedController currentSceneController = GameManager.Instance.GetCurrentSceneController<CrossBreedController>();
		PlantTypeID plantTypeID = currentSceneController.currentPlant.GetPlantType();
		int firstBoxIndex = 0;
		int i;
		PlantTypeID type;
		// Picks the first shuffled blueprint not matching the current plant as partner; firstBoxIndex
		// counts the leading matches so the boxes start there.
		for (i = 0; i < _blueprints.Count; i++)
		{
			type = _blueprints[i].type;
			if (type != plantTypeID)
			{
				plantTypeID = type;
				break;
			}
			firstBoxIndex++;
		}
		currentSceneController.SetCrossBreedPlant(plantTypeID);
		// Five boxes: (5 + 1) / 2 = 3 in integer division, so 5 × 3 = 15.
		LOOP_DISTANCE = boxSpacing * Mathf.CeilToInt((boxCount + 1) / 2);
		int introScrollOffset = 0 * Mathf.Min(INTRO_SCROLL_BOXES, _blueprints.Count - boxCount);
		for (int j = 0; j < boxCount; j++)
		{
			CrossBreedSelectorBox box = Object.Instantiate(selectorBoxPrefab, selectorBoxParent).GetComponent<CrossBreedSelectorBox>();
			box.Setup(this);
			int blueprintIndex = firstBoxIndex + j - introScrollOffset;
			// Wraps into the blueprint list in both directions.
			blueprintIndex %= _blueprints.Count;
			if (blueprintIndex < 0)
			{
				blueprintIndex += _blueprints.Count;
			}
			box.SetPlant(_blueprints[blueprintIndex]);
			_selectorBoxes.Add(box);
			// Boxes run leftward from the parent's origin.
			box.transform.localPosition = Vector3.left * (boxSpacing * j + rowOffset);
		}
		// Loop points and pinned rope ends sit one spacing beyond each end box.
		_rightLoopPosition = _selectorBoxes[boxCount - 1].transform.localPosition + Vector3.left * boxSpacing;
		_leftLoopPosition = _selectorBoxes[0].transform.localPosition + Vector3.right * boxSpacing;
		AddRopeEnds(_rightLoopPosition, "RightEnd").SetAsLastSibling();
		AddRopeEnds(_leftLoopPosition, "LeftEnd").SetAsFirstSibling();
		// Blueprint indices for the next box to enter on the left and on the right; they wrap when
		// used.
		_leftLoopInt = -1 + firstBoxIndex - introScrollOffset;
		_rightLoopInt = boxCount + firstBoxIndex - introScrollOffset;
		_seedPool = new ReusePool<CrossBreedSeed>(5, 15, CreateReusableSeed);
		rope.Init(this);
		// With five boxes, the right end box moves to the left at start.
		if (boxCount > 4)
		{
			LoopLeft();
		}
	}

	private Transform AddRopeEnds(Vector3 pos, string name)
	{
		GameObject ropeEnd = new GameObject(name);
		ropeEnd.transform.parent = selectorBoxParent;
		CrossBreedSelectorBox box = ropeEnd.AddComponent<CrossBreedSelectorBox>();
		box.pinned = true;
		ropeEnd.transform.localPosition = pos;
		return ropeEnd.transform;
	}

	public void Tick()
	{
		if (_panState != null)
		{
			if (_panState.IsReleased())
			{
				OnTouchEnd(_panState);
			}
			else
			{
				OnTouchUpdate(_panState);
			}
		}
		Vector3 position = base.transform.position;
		position.x = LOOP_DISTANCE;
		position.x = 0f - LOOP_DISTANCE;
		// Needs more than three boxes and a finished intro. A last box beyond −LOOP_DISTANCE moves
		// to the front; a first box beyond +LOOP_DISTANCE moves to the back.
		if (_selectorBoxes.Count > 3 && !_doingIntro)
		{
			Vector3 lastBoxPosition = _selectorBoxes[_selectorBoxes.Count - 1].transform.position;
			if (lastBoxPosition.x < 0f - LOOP_DISTANCE)
			{
				LoopLeft();
			}
			else if (_selectorBoxes[0].transform.position.x > LOOP_DISTANCE)
			{
				LoopRight();
			}
		}
	}

	public void OnIntroEnd()
	{
		_doingIntro = false;
	}

	/// <summary>
	/// Returns the first rail whose x span contains the position, otherwise the rail with the
	/// nearest bounds.
	/// </summary>
	public BoxCollider GetRailColliderBellowPosition(Vector3 position)
	{
		float closestDistance = float.PositiveInfinity;
		int closestIndex = -1;
		for (int i = 0; i < railColliders.Length; i++)
		{
			BoxCollider boxCollider = railColliders[i];
			Bounds bounds = boxCollider.bounds;
			if (bounds.max.x >= position.x && bounds.min.x <= position.x)
			{
				return railColliders[i];
			}
			float distance = Vector3.Distance(position, boxCollider.ClosestPointOnBounds(position));
			if (distance < closestDistance)
			{
				closestDistance = distance;
				closestIndex = i;
			}
		}
		return railColliders[closestIndex];
	}

	/// <summary>
	/// Moves the last box to the front with the blueprint before the row. The rope returns the new
	/// right loop point, and the left one shifts 5 right.
	/// </summary>
	private void LoopLeft()
	{
		CrossBreedSelectorBox box = _selectorBoxes[_selectorBoxes.Count - 1];
		_selectorBoxes.RemoveAt(_selectorBoxes.Count - 1);
		_selectorBoxes.Insert(0, box);
		if (_leftLoopInt < 0)
		{
			_leftLoopInt += _blueprints.Count;
		}
		box.SetPlant(_blueprints[_leftLoopInt]);
		_leftLoopInt--;
		_rightLoopInt--;
		if (_rightLoopInt < 0)
		{
			_rightLoopInt += _blueprints.Count;
		}
		_rightLoopPosition = rope.LoopLeft(_leftLoopPosition);
		_leftLoopPosition += Vector3.right * BOX_DISTANCE;
	}

	/// <summary>
	/// Mirror of LoopLeft: the first box goes to the back with the blueprint after the row.
	/// </summary>
	private void LoopRight()
	{
		CrossBreedSelectorBox box = _selectorBoxes[0];
		_selectorBoxes.RemoveAt(0);
		_selectorBoxes.Add(box);
		if (_rightLoopInt >= _blueprints.Count)
		{
			_rightLoopInt %= _blueprints.Count;
		}
		box.SetPlant(_blueprints[_rightLoopInt]);
		_rightLoopInt++;
		_leftLoopInt++;
		if (_leftLoopInt >= _blueprints.Count)
		{
			_leftLoopInt %= _blueprints.Count;
		}
		_leftLoopPosition = rope.LoopRight(_rightLoopPosition);
		_rightLoopPosition += Vector3.left * BOX_DISTANCE;
	}

	public bool IsStationary()
	{
		return rope.IsStationary();
	}

	public CrossBreedSeed GetSeed()
	{
		return _seedPool.GetRetainedReusable();
	}

	public CrossBreedSeed CreateReusableSeed()
	{
		return Object.Instantiate(seedPrefab, -Vector3.up * 666f, Quaternion.identity).GetComponent<CrossBreedSeed>();
	}

	public bool ShouldReceiveTouch(STTouch touch)
	{
		// Rejects a touch while a pan is held or during the intro, or more than 8 units vertically
		// from the selector on the z = 0 plane.
		if (_panState != null || _doingIntro)
		{
			return false;
		}
		if (Mathf.Abs(TouchToPosition(touch).y - base.transform.position.y) > 8f)
		{
			return false;
		}
		return true;
	}

	public void ReceiveTouch(STTouch touch)
	{
		_panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
		_panState.Setup(touch, TouchToPosition, TouchOffset);
		OnTouchStart(_panState);
	}

	public int GetTouchPriority()
	{
		return 2;
	}

	public Vector3 TouchToPosition(STTouch touch)
	{
		return SimplyTouch.PositionAtZPerspective(touch.Position, 0f, null);
	}

	public Vector3 TouchOffset(Vector3 touchPosition)
	{
		return touchPosition;
	}

	protected override void Destroy()
	{
		// Returns a pan still held when the selector is destroyed.
		if (_panState != null)
		{
			_panState.Unretain();
		}
	}

	private void OnTouchStart(PanState panState)
	{
		rope.OnTouchStart(panState);
	}

	private void OnTouchUpdate(PanState panState)
	{
		rope.OnTouchUpdate(panState);
	}

	private void OnTouchEnd(PanState panState)
	{
		rope.OnTouchEnd(panState, false);
		// Releasing and clearing the pan lets ShouldReceiveTouch accept the next touch.
		panState.Unretain();
		_panState = null;
	}
}
