/// <summary>
/// How a menu is shown: as a screen of the stack or as a popup over it.
/// </summary>
public enum MenuShownAs { Screen, Popup }

/// <summary>
/// Where a shown menu comes from: a Resources prefab or an existing GameObject.
/// </summary>
public enum MenuShownFrom { Resources, GameObject }

public enum AlbeRixGender { u, m, f }

/// <summary>
/// Extra data of the game objects (catalogue items), see GameObjectInfoAccessor.EXTRADATA_ASSOCIATION.
/// </summary>
public enum AlbeRixGameObjectTypeInfo {
	slot_associated, slot_palette, slot_removible, slot_use_model, slot_colorable, slot_scale_range, slot_positiony_range,
	avatarbody_url,
	avatarcomplement_model, avatarcomplement_slot, avatarcomplement_url, avatarcomplement_tab, avatarcomplement_default,
	avatarcomplement_gender, avatarcomplement_price, avatarcomplement_offsetX, avatarcomplement_offsetY,
	avatarmodel_url, avatarmodel_palette, avatarmodel_offsetX, avatarmodel_offsetY,
	achievement_texture
}

/// <summary>
/// Extra data of the entity objects (what a user owns), see EntityObjectAccessor.EXTRADATA_ASSOCIATION.
/// </summary>
public enum AlbeRixEntityObjectTypeInfo { avatarcomplement_color, avatarcomplement_is_on, avatarcomplement_scale, avatarcomplement_offsetY }
