/*
 * A shop tile for one avatar complement. NewInstance loads the prefab for the current screen
 * orientation, subscribes it to the mannequin's palette and slot events, and shows either the
 * owned marker or the price. Start then loads the complement and model images asynchronously. Each
 * image that arrives recomputes Ratio, which rescales both textures and re-runs the Offset setter,
 * and that setter shrinks and shifts TexturesRoot so the combined picture stays inside
 * ModelReference. Start and the event handlers read Complement, Model, Mannequin and Slot with no
 * null checks, so only NewInstance should create tiles.
 */
using UnityEngine;
using System;

public class AvatarShopItemBehaviour : MonoBehaviour
{
	#region Fields

	public UITexture Texture;
	public UITexture TextureModel;
	public Transform TexturesRoot;
	public Transform ModelReference;
	public UILabel LabelPrice;
	public GameObject ShownIfOwned;
	public GameObject ShownIfOn;

	#endregion

	#region Properties

	public BackendGameObjectInfo Model { get; private set; }

	public BackendGameObjectInfo Complement { get; private set; }

	public MannequinReferenceBehaviour Mannequin { get; private set; }

	public AvatarSlotBehaviour Slot { get; private set; }

	/// <summary>
	/// Uniform scale applied to TexturesRoot. Awake sets it to 1, and only the Offset setter
	/// changes it afterwards, always to a value of at most 1.
	/// </summary>
	public float TexturesRootRatio { get; private set; }

	private Vector2 offset;
	public Vector2 Offset
	{
		get
		{
			return offset;
		}

		private set
		{
			offset = value;

			// Texture
			Vector2 offsetAtCurrentRatio = offset * Ratio;
			// The offset is in unscaled image pixels, so it is multiplied by Ratio to match the
			// scaled texture sizes; z is fixed at -1.
			Texture.transform.localPosition = new Vector3(offsetAtCurrentRatio.x, offsetAtCurrentRatio.y, -1);

			// Model: prevent cutting the model
			Vector2 topRightCharacter = this.CalculateTopRight(this.Texture.transform.localPosition, this.Texture.transform.localScale);
			// These corners give the bounding box of both textures together. For example, a
			// 100x200 character at (20,0) and a 100x100 model at (0,0) give width
			// max(70,50)-min(-30,-50)=120 and height max(100,50)-min(-100,-50)=200.
			Vector2 bottomLeftCharacter = this.CalculateBottomLeft(this.Texture.transform.localPosition, this.Texture.transform.localScale);
			Vector2 topRightModel = this.CalculateTopRight(this.TextureModel.transform.localPosition, this.TextureModel.transform.localScale);
			Vector2 bottomLeftModel = this.CalculateBottomLeft(this.TextureModel.transform.localPosition, this.TextureModel.transform.localScale);
			float width = Mathf.Max(topRightCharacter.x, topRightModel.x) - Mathf.Min(bottomLeftCharacter.x, bottomLeftModel.x);
			float height = Mathf.Max(topRightCharacter.y, topRightModel.y) - Mathf.Min(bottomLeftCharacter.y, bottomLeftModel.y);
			Vector2 combinedSize = new Vector2(width, height);
			// Scale that fits the combined box inside ModelReference's size, capped at 1 so the
			// tile never enlarges.
			float ratio = Mathf.Min(1, this.CalculateRatio(combinedSize, this.ModelReference.localScale));
			// Applies when shrinking is needed, or when the root was shrunk before and may now
			// grow back towards 1; when both are 1, nothing changes.
			if (1 > ratio || 1 > this.TexturesRootRatio)
			{
				this.TexturesRootRatio = ratio;
				this.TexturesRoot.localScale = Vector3.one * ratio;
			}

			// Bottom-right corners are compared: the textures may not pass the reference's right
			// edge (x) or its bottom edge (y).
			Vector2 offsetModelMax = this.CalculateBottomRight(this.ModelReference.localPosition,this.ModelReference.localScale);
			Vector2 offsetCharacterMin = this.CalculateBottomRight(this.Texture.transform.localPosition, this.Texture.transform.localScale * this.TexturesRootRatio);
			Vector2 offsetModelMin = this.CalculateBottomRight(this.TextureModel.transform.localPosition , this.TextureModel.transform.localScale * this.TexturesRootRatio);
			// Takes the rightmost x and the lowest y of the two scaled textures.
			Vector2 offsetTextureMin = new Vector2(Mathf.Max(offsetCharacterMin.x, offsetModelMin.x), Mathf.Min(offsetCharacterMin.y, offsetModelMin.y));
			Vector2 offsetDiff = offsetModelMax - offsetTextureMin;
			// Clamping x to at most 0 and y to at least 0 only ever moves the root left or up. For
			// example, reference corner (50,-50) and texture corner (60,-40) give diff (-10,-10),
			// so the root moves to (-10,0).
			Vector2 offsetLimited = new Vector2(Mathf.Min(0,offsetDiff.x), Mathf.Max(0,offsetDiff.y));
			this.TexturesRoot.localPosition = offsetLimited;
		}
	}

	private float ratio;
	public float Ratio
	{
		get
		{
			return ratio;
		}

		set
		{
			// Stores the value and resizes both textures from their pixel sizes. Offset is then
			// reassigned to itself, so its setter reruns the fitting with the new sizes.
			ratio = value;

			// Character (Texture):
			SetRatioToTexture(this.Texture, ratio);

			// Model:
			SetRatioToTexture(this.TextureModel, ratio);

			// Offset will be recalculated because of the new ratios..
			Offset = Offset;
		}
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Returns null for a null complement and throws ArgumentException if the prefab can't be
	/// loaded or instantiated.
	/// </summary>
	public static AvatarShopItemBehaviour NewInstance(BackendGameObjectInfo complement, MannequinReferenceBehaviour mannequin, Transform parent = null)
	{
		if (null == complement)
		{
			return null;
		}

		// Build full path from definitions
		string objectName = "AvatarItem";
		string pathBase = "avatar/";
		string path = pathBase + AlbeRixConsts.GetObjectNameWithOrientation(objectName, PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);

		// Get GameObject from resources
		UnityEngine.Object resource = Resources.Load(path);
		GameObject newGameObject = (null != resource) ? Instantiate(resource) as GameObject : null;
		if (null == newGameObject)
		{
			throw new ArgumentException("Instantiting new");
		}
		// Rename gameobject...
		newGameObject.name = string.Format("AvatarItem_{0}", complement.Id);

		// Behaviour Settings:
		AvatarShopItemBehaviour item = newGameObject.GetComponent<AvatarShopItemBehaviour>();
		item.Complement = complement;

		item.Mannequin = mannequin;
		// These subscriptions are removed in OnDestroy; without that, the mannequin would keep
		// calling into destroyed tiles.
		item.Mannequin.colorPalette.onColorChanged += item.OnColorChanged;
		item.Mannequin.onSlotsUpdated += item.OnSlotsUpdated;

		item.Slot = mannequin[complement];

		// Acquired
		bool acquired = 0 < PerpetuousObjectBehaviour.Instance.Account.GetUserObjectAmount(complement.Id, -1);
		// The item counts as owned when the account holds more than 0 of it; owned items hide the
		// price label.
		item.ShownIfOwned.SetActive(acquired);

		// Price if not acquired..
		item.LabelPrice.gameObject.SetActive(!acquired);
		if (!acquired)
		{
			// The price is stored as a long with a default of 0, and is truncated to int before
			// formatting.
			item.LabelPrice.text = ((int)complement.GetExtraData<long>(AlbeRixGameObjectTypeInfo.avatarcomplement_price, 0)).ToStringInt();
		}

		// Model
		string modelId = complement.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarcomplement_model);
		// The model is looked up by the id stored on the complement.
		item.Model = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[modelId];

		// set parent
		if (null != parent)
		{
			// Resets scale and position so the prefab sits at its parent's origin.
			newGameObject.transform.parent = parent;
			newGameObject.transform.localScale = Vector3.one;
			newGameObject.transform.localPosition = Vector3.zero;
		}

		// Resolve color...
		string colorId = item.Slot.Palette;
		// Applies the palettes' current colours right away instead of waiting for a change event;
		// Color.white is passed as colorBefore, which OnColorChanged ignores.
		if (null != colorId) { item.OnColorChanged(mannequin.colorPalette, colorId, Color.white); }
		colorId = item.Model.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarmodel_palette, null);
		if (null != colorId) { item.OnColorChanged(mannequin.colorPalette, colorId, Color.white); }

		// return newly instantiated shop item
		return item;
	}

	#endregion

	#region MonoBehaviour

	void Awake()
	{
		// Writes the backing field directly, because the Ratio setter would resize textures and
		// run the offset fitting before anything is loaded.
		this.ratio = 1;
		this.TexturesRootRatio = 1;

		// Fails early if any inspector reference is unassigned, since the setters and NewInstance
		// use them unchecked.
		if (null == Texture)
		{
			throw new NullReferenceException("Texture");
		}

		if (null == TextureModel)
		{
			throw new NullReferenceException("TextureModel");
		}

		if (null == TexturesRoot)
		{
			throw new NullReferenceException("TexturesRoot");
		}

		if (null == ModelReference)
		{
			throw new NullReferenceException("ModelReference");
		}

		if (null == LabelPrice)
		{
			throw new NullReferenceException("LabelPrice");
		}

		if (null == ShownIfOwned)
		{
			throw new NullReferenceException("ShownIfOwned");
		}

		if (null == ShownIfOn)
		{
			throw new NullReferenceException("ShownIfOn");
		}
	}

	void Start()
	{
		// load character image
		string characterUrl = Complement.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarcomplement_url);
		// Offsets are stored as longs and default to 0 when absent.
		float characterOffsetX = Complement.GetExtraData<long>(AlbeRixGameObjectTypeInfo.avatarcomplement_offsetX, 0);
		float characterOffsetY = Complement.GetExtraData<long>(AlbeRixGameObjectTypeInfo.avatarcomplement_offsetY, 0);
		TextureCache.instance.LoadTexture(characterUrl, (Texture2D result) =>
		{
			if (null != result)
			{
				SetModelTexture(result, Texture);
			}
		}, false);

		// load model image..
		float modelOffsetX = Model.GetExtraData<long>(AlbeRixGameObjectTypeInfo.avatarmodel_offsetX, 0);
		float modelOffsetY = Model.GetExtraData<long>(AlbeRixGameObjectTypeInfo.avatarmodel_offsetY, 0);
		string modelUrl = Model.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarmodel_url, null);
		// The model image is optional; without a URL, TextureModel keeps no texture and
		// SetRatioToTexture skips it.
		if (!string.IsNullOrEmpty(modelUrl))
		{
			TextureCache.instance.LoadTexture(modelUrl,result =>
			{
				if (null != result)
				{
					SetModelTexture(result, TextureModel);
				}
			}, false);
		}

		// calculate offset
		Vector2 offsetCharacter = new Vector2(characterOffsetX, characterOffsetY);
		Vector2 offsetModel = new Vector2(modelOffsetX, modelOffsetY);
		// Set before the images arrive. Later, each SetModelTexture call changes Ratio, which
		// reapplies this offset at the new scale; the call below then sets the initial "on"
		// marker.
		Offset = offsetCharacter - offsetModel;

		// change alpha...
		this.OnSlotsUpdated(this.Mannequin);
	}

	void OnDestroy()
	{
		Mannequin.colorPalette.onColorChanged -= OnColorChanged;
		Mannequin.onSlotsUpdated -= OnSlotsUpdated;
	}

	void OnClick()
	{
		// Only asks the mannequin to toggle; the "on" marker is refreshed through OnSlotsUpdated.
		Mannequin.ToggleComplement(Complement);
	}

	#endregion

	#region Color
	/// <summary>
	/// Both checks are independent, so one palette change can recolour the model texture, the
	/// character texture, both or neither.
	/// </summary>
	public void OnColorChanged(ColorPaletteBehaviour paletteBehaviour, string palette, Color colorBefore)
	{
		// Update texture color if palette matches..
		string modelPalette = this.Model.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarmodel_palette, null);
		if ((null != modelPalette) && (palette == modelPalette))
		{
			TextureModel.color = paletteBehaviour[palette];
		}

		// Update texture color if palette matches..
		string slotPalette = this.Slot.SlotInfo.GetExtraData<string>(AlbeRixGameObjectTypeInfo.slot_palette, null);
		if ((null != slotPalette) && (palette == slotPalette))
		{
			Texture.color = paletteBehaviour[palette];
		}
	}
	#endregion

	#region Locals

	private void SetModelTexture(Texture2D modelTexture, UITexture destination)
	{
		destination.mainTexture = modelTexture;
		// Each arriving image overwrites Ratio from its own size, so the image that arrives last
		// sets the scale for both. For example, a 400x200 image with a 200x200 reference gives
		// min(1, min(0.5, 1)) = 0.5.
		Ratio = Mathf.Min(1, CalculateRatio(new Vector2(modelTexture.width, modelTexture.height), this.ModelReference.localScale));
	}

	private void SetRatioToTexture(UITexture texture, float ratio)
	{
		// A texture that hasn't loaded yet keeps its current scale.
		if (null != texture.mainTexture)
		{
			Texture texture2d = texture.mainTexture;
			Vector2 size = new Vector2(texture2d.width * ratio, texture2d.height * ratio);
			// The scale is set to the pixel size times ratio; converting the Vector2 to a Vector3
			// leaves z at 0.
			texture.transform.localScale = size;
		}
	}

	/// <summary>
	/// Smaller of the two axis ratios, so the whole size fits inside reference. A zero size divides
	/// to infinity, which the callers' Mathf.Min(1, …) turns into 1.
	/// </summary>
	private float CalculateRatio(Vector2 values, Vector2 reference)
	{
		float horizontalRatio =  reference.x / values.x;
		float verticalRatio = reference.y / values.y;
		return Mathf.Min(horizontalRatio, verticalRatio);
	}

	private Vector2 CalculateTopRight(Vector2 position, Vector2 size)
	{
		return position + size / 2;
	}

	private Vector2 CalculateBottomLeft(Vector2 position, Vector2 size)
	{
		return position - size / 2;
	}

	/// <summary>
	/// Positions are centres, so half the size is added to x and subtracted from y.
	/// </summary>
	private Vector2 CalculateBottomRight(Vector2 position, Vector2 size)
	{
		return new Vector2(position.x + size.x / 2, position.y - size.y / 2);
	}

	/// <summary>
	/// The "on" marker shows only when the slot is shown and holds this exact complement.
	/// </summary>
	public void OnSlotsUpdated(MannequinReferenceBehaviour mannequin)
	{
		// Alpha
		this.ShownIfOn.SetActive(this.Slot.IsShown() && (this.Slot.Complement.Id == this.Complement.Id));
	}

	#endregion
}
