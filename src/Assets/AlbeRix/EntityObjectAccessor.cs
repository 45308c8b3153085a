using System;
using System.Collections.Generic;
using UnityEngine;

public static class EntityObjectAccessor
{
	/// <summary>
	/// The extra data association.
	/// </summary>
	public static readonly Dictionary<AlbeRixEntityObjectTypeInfo, BackendGameObjectInfoConfig> EXTRADATA_ASSOCIATION = new Dictionary<AlbeRixEntityObjectTypeInfo, BackendGameObjectInfoConfig> {
		{ AlbeRixEntityObjectTypeInfo.avatarcomplement_color, new BackendGameObjectInfoConfig(0, BackendExtraDataKey.properties) },
		{ AlbeRixEntityObjectTypeInfo.avatarcomplement_is_on, new BackendGameObjectInfoConfig(0, BackendExtraDataKey.integers) },
		{ AlbeRixEntityObjectTypeInfo.avatarcomplement_scale, new BackendGameObjectInfoConfig(0, BackendExtraDataKey.floats) },
		{ AlbeRixEntityObjectTypeInfo.avatarcomplement_offsetY, new BackendGameObjectInfoConfig(1, BackendExtraDataKey.floats) }
	};
	
	/// <summary>
	/// Gets the extra data.
	/// </summary>
	/// <param name="info">Info.</param>
	/// <param name="key">Key.</param>
	/// <param name="objectInfoConfig">Object info config.</param>
	public static T GetExtraData<T>(this BackendEntityObject info, AlbeRixEntityObjectTypeInfo key, BackendGameObjectInfoConfig objectInfoConfig = null)
	{
		// Declare documentation key value
		BackendGameObjectInfoConfig documentationKeyValue = EXTRADATA_ASSOCIATION[key];
		
		// Override defaults if necessary
		if (null != objectInfoConfig) {
			// A copy is made so the per-call defaults never change the shared entry in
			// EXTRADATA_ASSOCIATION. A key missing from that dictionary throws
			// KeyNotFoundException above.
			documentationKeyValue = new BackendGameObjectInfoConfig(documentationKeyValue.Index, documentationKeyValue.InfoType);
			documentationKeyValue.DefaultFloat = objectInfoConfig.DefaultFloat;
			documentationKeyValue.DefaultInteger = objectInfoConfig.DefaultInteger;
			documentationKeyValue.DefaultProperty = objectInfoConfig.DefaultProperty;
		}
		
		// Get extra data
		return info.ExtraData.GetExtraData<T> (documentationKeyValue, default(T));
	}

	/// <summary>
	/// Builds the avatar complement.
	/// </summary>
	/// <returns>The avatar complement.</returns>
	/// <param name="isOn">If set to <c>true</c> is on.</param>
	/// <param name="color">Color.</param>
	/// <param name="scale">Scale.</param>
	/// <param name="offsetY">Offset y.</param>
	public static BackendExtraData BuildAvatarComplement(bool isOn, Color color = new Color(), float scale = 1, float offsetY = 0)
	{
		// New extra data
		BackendExtraData extraData = new BackendExtraData();
		
		// Add base info
		extraData.SetInteger(EXTRADATA_ASSOCIATION[AlbeRixEntityObjectTypeInfo.avatarcomplement_is_on].Index, isOn ? 1 : 0);
		// When off, only the is_on integer is written; color, scale and offset are left unset.
		if (isOn) {
			// Indexes are per value type, so color at property 0 and scale at float 0 do not
			// collide. The default Color() has all components zero.
			extraData.SetProperty(EXTRADATA_ASSOCIATION[AlbeRixEntityObjectTypeInfo.avatarcomplement_color].Index, ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Serialize(color));
			extraData.SetFloat(EXTRADATA_ASSOCIATION[AlbeRixEntityObjectTypeInfo.avatarcomplement_scale].Index, scale);
			extraData.SetFloat(EXTRADATA_ASSOCIATION[AlbeRixEntityObjectTypeInfo.avatarcomplement_offsetY].Index, offsetY);
		}
		
		return extraData;
	}
}
