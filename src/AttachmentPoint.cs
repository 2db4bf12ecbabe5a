/*
 * Slot on a character that holds one accessory, either spawned by ID through the accessory manager
 * or handed in already picked. Awake clears the ID, caches the transform and calls Setup, but only
 * in play mode, so Attach must run after it. InterestedIn accepts an ID only for an empty slot of
 * matching type. Attach then instantiates, parents and resets the accessory before OnAttach runs.
 * Subclasses add behaviour through the empty virtual hooks.
 */
using UnityEngine;

[System.Serializable]
public class AttachmentPoint : MonoBehaviour
{
	[System.NonSerialized]
	public CharacterPlant character;

	[System.NonSerialized]
	public PlantTypeID plantTypeID;

	public AttachmentPointType type = AttachmentPointType.None;
	public bool prefilled;

	[System.NonSerialized]
	public bool hasPickedAttachedAccessory;

	[System.NonSerialized]
	public AccessoryID accessoryID = AccessoryID.None;

	protected Transform _transform;
	protected Accessory _accessory = null;

	// Hack to avoid non uniform + non aligned transform scaling issue where scaling is interpreted in pre rotation space in different ways by unity and by the 3D apps
	private bool _isNonUniformNonAlignedTransform;

	public void Awake()
	{
		if(Application.isPlaying)
		{
			accessoryID = AccessoryID.None;
			_transform = transform;
			Setup();
		}
	}

	public void FixNonUniformNonAlignedScaling()
	{
		// Only prefilled points with a non-axis-aligned local rotation are wrapped in an unrotated
		// pivot at the same position and parent, so their scale is then applied in that pivot's
		// space.
		if(prefilled && transform.localEulerAngles.IsNonAlignedRotation())
		{
			GameObject pivot = new GameObject("nonAlignedTransformPivot");
			pivot.transform.localScale = Vector3.one;
			pivot.transform.position = transform.position;
			pivot.transform.parent = transform.parent;
			pivot.transform.localRotation = Quaternion.identity;
			transform.parent = pivot.transform;

			_isNonUniformNonAlignedTransform = true;
		}
	}

	public bool HasAccessory()
	{
		return _accessory != null || hasPickedAttachedAccessory;
	}

	public T GetAccessory<T>() where T : Accessory
	{
		return _accessory as T;
	}

	public bool InterestedIn(AccessoryID id)
	{
		// A slot that holds, or is already assigned, an accessory refuses any ID; otherwise the
		// blueprint's attachment type must match.
		if(accessoryID != AccessoryID.None || HasAccessory()) return false;
		AccessoryBlueprint blueprint = GameManager.Instance.accessoryHub.IDToBlueprint((int)id);
		return blueprint.attachmentPointType == type;
	}

	public Accessory Attach(AccessoryID id)
	{
		accessoryID = id;

		if(_isNonUniformNonAlignedTransform)
		{
			// Re-expresses the scale in the pivot's space; a mirror on x alone is undone, so (-1,
			// 2, 1) becomes (1, 2, 1).
			Vector3 localScale = transform.parent.InverseTransformVector(transform.localScale);
			if(localScale.x < 0 && localScale.y > 0 && localScale.z > 0)
			{
				localScale.x *= -1;
			}
			transform.localScale = localScale;
		}

		_accessory = SingleBehaviour<AccessoryManager>.Instance.Instantiate(id, plantTypeID);
		_accessory.transform.parent = _transform;
		_accessory.transform.localScale = Vector3.one;
		_accessory.transform.localRotation = Quaternion.identity;
		_accessory.transform.localPosition = Vector3.zero;
		
		if(character != null)
		{
			SingleBehaviour<AccessoryManager>.Instance.OverrideTransform(_accessory, plantTypeID);
		}

		_accessory.AttachTo(this);
		OnAttach();

		return _accessory;
	}

	public void AttachPickedAccessory(Accessory accessory, out Accessory oldAccessory)
	{
		// The previous accessory is returned only if it was also a picked one; an accessory placed
		// by Attach is replaced without being handed back.
		oldAccessory = null;
		if(hasPickedAttachedAccessory)
		{
			oldAccessory = _accessory;
		}

		_accessory = accessory;
		hasPickedAttachedAccessory = true;
		if(accessory != null)
		{
			_accessory.AttachTo(this);
		}
	}

	public virtual void Config() {}
	public virtual void OnAttach() {}
	public virtual void Setup() {}
	public virtual void Tick() {}
	public virtual void LateTick() {}
}
