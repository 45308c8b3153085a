/*
 * Each instance draws one avatar slot: a complement texture placed on the mannequin, plus an
 * optional model texture tinted from the shared color palette. InstanceNew builds the slot from
 * its backend slot info. It reads the scale and vertical-move limits and the list of slots to
 * clear when this one is filled, then leaves the slot inactive until Show supplies a texture. Size
 * and position come from three values kept in step: Ratio (the mannequin fit factor),
 * ScaledPercentage (the user's scale) and MovedPixels (the user's drag). Changing Ratio, calling
 * Scale or ScaleSet, or calling Move recomputes the transform and then refreshes the model through
 * UpdateModel.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AvatarSlotBehaviour : MonoBehaviour
{
    public UITexture TextureComplement;
    public UITexture TextureModel;

    public BackendGameObjectInfo ComplementDefault { get; set; }
    public BackendGameObjectInfo SlotInfo { get; private set; }
    public BackendGameObjectInfo Complement { get; private set; }
    public BackendGameObjectInfo Model { get; private set; }
    public MannequinReferenceBehaviour Manneqin { get; private set; }
    public float ScaleRange { get; private set; }
    public float PositionYRange { get; private set; }
    public Vector2 Offset { get; private set; }
    public Vector2 MovedPixels { get; private set; }
    public Vector2 ModelOffset { get; private set; }
    public float ScaledPercentage { get; private set; }
    public Vector2 OriginPosition { get; private set; }
    public string ModelPalette { get; private set; }
    public IEnumerable<string> ToAssociated { get; private set; }
    public string Slot { get { return SlotInfo != null ? SlotInfo.ProgId : null; } }
    /// <summary>
    /// True only when the slot's removable flag equals 1; such slots are skipped by ShouldRestore
    /// and by default assignment in the mannequin.
    /// </summary>
    public bool Removible { get { return SlotInfo != null ? 1 == SlotInfo.GetExtraData<long>(AlbeRixGameObjectTypeInfo.slot_removible, 0) : false; } }
    public string Palette { get { return SlotInfo != null ? SlotInfo.GetExtraData<string>(AlbeRixGameObjectTypeInfo.slot_palette, null) : null; } }
    /// <summary>
    /// Counts only while the slot is shown and the account holds none of its complement, so a
    /// hidden or owned complement adds 0 to the mannequin's TotalPrice.
    /// </summary>
    public float Price
    {
        get
        {
            float price = 0;
            if (IsShown())
            {
                var owned = 0 < PerpetuousObjectBehaviour.Instance.Account.GetUserObjectAmount(Complement.Id);
                if (!owned)
                {
                    price = Complement.GetExtraData<long>(AlbeRixGameObjectTypeInfo.avatarcomplement_price, 0);
                }
            }

            return price;
        }
    }
    /// <summary>
    /// True when the slot is neither removable nor shown and no slot in ToAssociated is shown
    /// either; ids the mannequin does not know are skipped. The mannequin uses this to re-show
    /// ComplementDefault, so while another complement covers this slot, the slot stays empty.
    /// </summary>
    public bool ShouldRestore
    {
        get
        {
            var restore = !(Removible || IsShown());
            using (var enumerator = ToAssociated.GetEnumerator())
            {
                while (restore && enumerator.MoveNext())
                {
                    var slot = Manneqin[enumerator.Current];
                    if (null == slot)
                    {
                        continue;
                    }

                    restore = !slot.IsShown();
                }
            }

            return restore;
        }
    }
    public float Ratio
    {
        get { return ratio; }
        // Rebuilds the size from the raw texture size times ratio times ScaledPercentage, e.g. a
        // 200x100 texture at ratio 0.5 and ScaledPercentage 1.2 becomes 120x60. It then recomputes
        // the origin and calls Move(zero) to re-place the existing drag at the new ratio.
        set
        {
            ratio = value;
            float scale = ratio * ScaledPercentage;
            Texture texture = TextureComplement.mainTexture;
            Vector2 size = null != texture ? new Vector2(texture.width, texture.height) : Vector2.one;
            TextureComplement.transform.localScale = new Vector2(size.x * scale, size.y * scale);
            OriginPosition = Offset * ratio;
            Move(Vector2.zero);
        }
    }
    private float ratio;

    /// <summary>
    /// The slot id comes from SlotInfo.ProgId and names both the game object and the mannequin's
    /// dictionary key.
    /// </summary>
    public static AvatarSlotBehaviour InstanceNew(BackendGameObjectInfo SlotInfo, MannequinReferenceBehaviour manneqin, Transform parent = null)
    {
        GameObject gameObject = Instantiate(Resources.Load("avatar/AvatarSlot")) as GameObject;
        var instance = gameObject.GetComponent<AvatarSlotBehaviour>();
        instance.SlotInfo = SlotInfo;
        instance.Manneqin = manneqin;
        // ScaleRange is at least 1, so Scale's bounds 1/ScaleRange and ScaleRange never cross;
        // e.g. a range of 2 allows 0.5 to 2.
        instance.ScaleRange = Mathf.Max(1.0f, (float)SlotInfo.GetExtraData<double>(AlbeRixGameObjectTypeInfo.slot_scale_range, 0.0));
        instance.PositionYRange = (float)SlotInfo.GetExtraData<double>(AlbeRixGameObjectTypeInfo.slot_positiony_range, float.MaxValue);
        // A negative configured range is treated as no limit on vertical movement.
        if (0f > instance.PositionYRange)
        {
            instance.PositionYRange = float.MaxValue;
        }

        // ToAssociated always starts with this slot's own id, followed by the configured
        // associated ids, so filling the slot hides both itself and those slots first.
        var associated = SlotInfo.GetExtraData<string>(AlbeRixGameObjectTypeInfo.slot_associated, null);
        if (!string.IsNullOrEmpty(associated))
        {
            associated = string.Join(",", new[] { instance.Slot, associated });
        }
        else
        {
            associated = instance.Slot;
        }

        instance.ToAssociated = AlbeRixConsts.Split(associated, null);
        gameObject.name = string.Format("slot_{0}", instance.Slot);

        // Stays inactive, so IsShown is false, until Show is called.
        gameObject.SetActive(false);
        manneqin.colorPalette.onColorChanged += instance.OnColorChanged;
        if (null != parent)
        {
            gameObject.transform.parent = parent;
            gameObject.transform.localScale = Vector3.one;
            gameObject.transform.localPosition = Vector3.zero;
        }

        return instance;
    }

    void Awake()
    {
        if (null == TextureComplement) { throw new System.NullReferenceException("TextureComplement"); }
        if (null == TextureModel) { throw new System.NullReferenceException("TextureModel"); }

        // Neutral starting values; ScaleSet divides by ScaledPercentage * Ratio, so neither may be
        // 0.
        ratio = 1;
        Offset = Vector2.zero;
        MovedPixels = Vector2.zero;
        ModelOffset = Vector2.zero;
        ScaledPercentage = 1f;
    }

    void Start() { }

    void OnDestroy()
    {
        Manneqin.colorPalette.onColorChanged -= OnColorChanged;
    }

    public void Show(Texture texture, BackendGameObjectInfo complement, float ratio)
    {
        var offsetX = complement.GetExtraData<long>(AlbeRixGameObjectTypeInfo.avatarcomplement_offsetX);
        var offsetY = complement.GetExtraData<long>(AlbeRixGameObjectTypeInfo.avatarcomplement_offsetY);
        Show(texture, complement, ratio, new Vector2(offsetX, offsetY));
    }

    /// <summary>
    /// Sets the raw texture size and offset, then the Ratio setter rescales. MovedPixels is saved,
    /// cleared and re-applied through Move, so an earlier drag carries over to the new complement,
    /// clamped to PositionYRange.
    /// </summary>
    public void Show(Texture texture, BackendGameObjectInfo complement, float ratio, Vector2 offset)
    {
        TextureComplement.mainTexture = texture;
        TextureComplement.transform.localScale = new Vector2(texture.width, texture.height);
        TextureComplement.transform.localPosition = offset;

        Complement = complement;
        Offset = offset;
        Ratio = ratio;

        Vector2 moved = MovedPixels;
        MovedPixels = Vector2.zero;
        OriginPosition = offset * this.Ratio;

        Move(moved);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// A null model, or one without a texture url, clears the model texture and its palette.
    /// Otherwise the texture loads asynchronously and UpdateModel places it when it arrives, while
    /// the palette color is applied straight away.
    /// </summary>
    public void ShowModel(BackendGameObjectInfo model)
    {
        Model = model;
        string textureUrl = null;
        if (null != model)
        {
            textureUrl = model.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarmodel_url);
            ModelPalette = model.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarmodel_palette);
        }

        if (!string.IsNullOrEmpty(textureUrl))
        {
            TextureCache.instance.LoadTexture(textureUrl, delegate(Texture2D result)
            {
                TextureModel.mainTexture = result;
                UpdateModel();
            });

            OnColorChanged(Manneqin.colorPalette, ModelPalette, TextureModel.color);
        }
        else
        {
            TextureModel.mainTexture = null;
            ModelPalette = null;
        }
    }

    public void Hide() { gameObject.SetActive(false); }
    public bool IsShown() { return gameObject.activeSelf; }
    /// <summary>
    /// Also writes the color into the mannequin's shared palette under this slot's Palette key,
    /// when the slot has one.
    /// </summary>
    public void SetColor(Color color)
    {
        TextureComplement.color = color;
        var palette = Palette;
        if (null != palette)
        {
            Manneqin.colorPalette[palette] = color;
        }
    }
    public Color GetColor() { return TextureComplement.color; }

    /// <summary>
    /// Adds step to the current percentage and clamps the result to the range from 1/ScaleRange to
    /// ScaleRange; e.g. with range 2, current 1.9 and step 0.2 give 2.1, which is stored as 2.
    /// </summary>
    public void Scale(float step)
    {
        var scalePercentage = ScaledPercentage + step;
        var scaleMax = ScaleRange;
        var scaleMin = 1 / ScaleRange;
        var scaleAfterRestrict = scalePercentage - scaleMax;
        var scaleBeforeRestrict = scalePercentage - scaleMin;
        var scalePercentageToSet = scalePercentage;
        if (0 < scaleAfterRestrict) { scalePercentageToSet = scaleMax; }
        else if (0 > scaleBeforeRestrict) { scalePercentageToSet = scaleMin; }

        ScaleSet(scalePercentageToSet);
    }

    /// <summary>
    /// Multiplies the current local scale by percentage/ScaledPercentage (Ratio cancels out), which
    /// relies on the scale already being texture size * Ratio * ScaledPercentage; e.g. going from 1
    /// to 1.5 grows it by half.
    /// </summary>
    public void ScaleSet(float percentage)
    {
        var totalPercentage = ScaledPercentage * Ratio;
        var scale = percentage * this.Ratio / totalPercentage;
        var scaleVector = TextureComplement.transform.localScale;
        scaleVector.x *= scale;
        scaleVector.y *= scale;
        TextureComplement.transform.localScale = scaleVector;
        ScaledPercentage = percentage;

        DoOnUpdated();
    }

    /// <summary>
    /// The offset is added to the accumulated MovedPixels rather than replacing it, and only y is
    /// clamped; e.g. with a range of 30, a y of -45 becomes -30. The pixels are scaled by Ratio and
    /// added to OriginPosition.
    /// </summary>
    public void Move(Vector2 offset)
    {
        var moved = MovedPixels + offset;
        if (System.Math.Abs(moved.y) > PositionYRange)
        {
            moved.y = PositionYRange * System.Math.Sign(moved.y);
        }
        MovedPixels = moved;

        Vector2 position = OriginPosition + moved * Ratio;
        TextureComplement.transform.localPosition = position;

        DoOnUpdated();
    }

    /// <summary>
    /// Reacts only to the palette entry used by the current model.
    /// </summary>
    public void OnColorChanged(ColorPaletteBehaviour paletteBehaviour, string palette, Color colorBefore)
    {
        if (!string.IsNullOrEmpty(ModelPalette) && palette == ModelPalette)
        {
            TextureModel.color = paletteBehaviour[palette];
        }
    }

    void DoOnUpdated()
    {
        UpdateModel();
    }

    /// <summary>
    /// Does nothing until both a model and its loaded texture exist. The model follows Ratio only:
    /// its size is texture size * Ratio and its position is the configured model offset * Ratio,
    /// unaffected by ScaledPercentage or MovedPixels.
    /// </summary>
    void UpdateModel()
    {
        if (null != Model && null != TextureModel.mainTexture)
        {
            var textureSize = new Vector2(TextureModel.mainTexture.width, TextureModel.mainTexture.height) * Ratio;
            var modelOffsetX = Model.GetExtraData<long>(AlbeRixGameObjectTypeInfo.avatarmodel_offsetX, 0);
            var modelOffsetY = Model.GetExtraData<long>(AlbeRixGameObjectTypeInfo.avatarmodel_offsetY, 0);
            ModelOffset = new Vector2(modelOffsetX, modelOffsetY);
            var modelPosition = ModelOffset * Ratio;

            TextureModel.transform.localPosition = modelPosition;
            TextureModel.transform.localScale = textureSize;
        }
    }
}
