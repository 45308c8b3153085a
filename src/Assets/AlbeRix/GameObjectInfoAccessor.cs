/*
 * Reads typed extra data from a BackendGameObjectInfo through a fixed table. The table maps each
 * AlbeRixGameObjectTypeInfo key to a BackendGameObjectInfoConfig, which pairs a number with one of
 * the properties, integers or floats groups. Both extension methods look the key up in that table
 * and pass the resulting config to the info's own GetExtraData<T>. The overload that takes a
 * default logs any failure and falls back to that default, while the other overload lets lookup
 * and read errors reach the caller.
 */
using System;
using System.Collections.Generic;
using CalmeZa.Apis;

/// <summary>
/// Several keys share one config: avatarbody_url, avatarcomplement_model and avatarmodel_url all
/// map to 0 in properties, so lookups for them pass the same number and group.
/// </summary>
public static class GameObjectInfoAccessor
{
	/// <summary>
	/// The extra data association.
	/// </summary>
	public static readonly Dictionary<AlbeRixGameObjectTypeInfo, BackendGameObjectInfoConfig> EXTRADATA_ASSOCIATION = new Dictionary<AlbeRixGameObjectTypeInfo, BackendGameObjectInfoConfig> {
		{ AlbeRixGameObjectTypeInfo.slot_associated, new BackendGameObjectInfoConfig(3, BackendExtraDataKey.properties) },
		{ AlbeRixGameObjectTypeInfo.slot_palette, new BackendGameObjectInfoConfig(5, BackendExtraDataKey.properties) },
		{ AlbeRixGameObjectTypeInfo.slot_removible, new BackendGameObjectInfoConfig(0, BackendExtraDataKey.integers) },
		{ AlbeRixGameObjectTypeInfo.slot_use_model, new BackendGameObjectInfoConfig(1, BackendExtraDataKey.integers) },
		{ AlbeRixGameObjectTypeInfo.slot_colorable, new BackendGameObjectInfoConfig(2, BackendExtraDataKey.integers) },
		{ AlbeRixGameObjectTypeInfo.slot_scale_range, new BackendGameObjectInfoConfig(0, BackendExtraDataKey.floats) },
		{ AlbeRixGameObjectTypeInfo.slot_positiony_range, new BackendGameObjectInfoConfig(1, BackendExtraDataKey.floats) },

		{ AlbeRixGameObjectTypeInfo.avatarbody_url, new BackendGameObjectInfoConfig(0, BackendExtraDataKey.properties) },
		{ AlbeRixGameObjectTypeInfo.avatarcomplement_model, new BackendGameObjectInfoConfig(0, BackendExtraDataKey.properties) },
		{ AlbeRixGameObjectTypeInfo.avatarcomplement_slot, new BackendGameObjectInfoConfig(6, BackendExtraDataKey.properties) },
		{ AlbeRixGameObjectTypeInfo.avatarcomplement_url, new BackendGameObjectInfoConfig(8, BackendExtraDataKey.properties) },
		{ AlbeRixGameObjectTypeInfo.avatarcomplement_tab, new BackendGameObjectInfoConfig(7, BackendExtraDataKey.properties) },
		{ AlbeRixGameObjectTypeInfo.avatarcomplement_default, new BackendGameObjectInfoConfig(3, BackendExtraDataKey.properties) },
		{ AlbeRixGameObjectTypeInfo.avatarcomplement_gender, new BackendGameObjectInfoConfig(4, BackendExtraDataKey.properties) },
		{ AlbeRixGameObjectTypeInfo.avatarcomplement_price, new BackendGameObjectInfoConfig(0, BackendExtraDataKey.integers) },
		{ AlbeRixGameObjectTypeInfo.avatarcomplement_offsetX, new BackendGameObjectInfoConfig(1, BackendExtraDataKey.integers) },
		{ AlbeRixGameObjectTypeInfo.avatarcomplement_offsetY, new BackendGameObjectInfoConfig(2, BackendExtraDataKey.integers) },
		{ AlbeRixGameObjectTypeInfo.avatarmodel_url, new BackendGameObjectInfoConfig(0, BackendExtraDataKey.properties) },
		{ AlbeRixGameObjectTypeInfo.avatarmodel_palette, new BackendGameObjectInfoConfig(1, BackendExtraDataKey.properties) },
		{ AlbeRixGameObjectTypeInfo.avatarmodel_offsetX, new BackendGameObjectInfoConfig(0, BackendExtraDataKey.integers) },
		{ AlbeRixGameObjectTypeInfo.avatarmodel_offsetY, new BackendGameObjectInfoConfig(1, BackendExtraDataKey.integers) },
		{ AlbeRixGameObjectTypeInfo.achievement_texture, new BackendGameObjectInfoConfig(7, BackendExtraDataKey.properties) },
	};
	
	/// <summary>
	/// Gets the extra data, or the default value on failure.
	/// </summary>
	/// <param name="info">Info.</param>
	/// <param name="key">Key.</param>
	/// <param name="defaultValue">Default value.</param>
	public static T GetExtraData<T>(this BackendGameObjectInfo info, AlbeRixGameObjectTypeInfo key, T defaultValue)
	{
		// Get the default value
		T value = defaultValue;
		// Both the table lookup and the read sit inside the try, so a key missing from the table
		// (the dictionary indexer throws KeyNotFoundException) is handled the same way as a failed
		// read.
		try {
			BackendGameObjectInfoConfig documentationKeyValue = EXTRADATA_ASSOCIATION[key];
			// This resolves to the overload taking a BackendGameObjectInfoConfig, not to this
			// method, so there is no recursion; value is overwritten only if the read returns
			// normally.
			value = info.GetExtraData<T>(documentationKeyValue);
		} catch (Exception exception) {
			// Any exception is logged and swallowed, so value still holds defaultValue; for
			// example, GetExtraData(info, key, 1f) yields 1f when the read throws.
			Logging.LogError(exception.ToString(), exception);
		}
		return value;
	}
	
	/// <summary>
	/// Gets the extra data.
	/// </summary>
	/// <param name="info">Info.</param>
	/// <param name="key">Key.</param>
	public static T GetExtraData<T>(this BackendGameObjectInfo info, AlbeRixGameObjectTypeInfo key)
	{
		// Declare documentation key value
		BackendGameObjectInfoConfig documentationKeyValue = EXTRADATA_ASSOCIATION[key];
		
		// Get extra data
		return info.GetExtraData<T>(documentationKeyValue);
	}
}
