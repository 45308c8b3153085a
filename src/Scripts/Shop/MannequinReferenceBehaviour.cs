/*
 * Builds and owns every avatar slot of the mannequin and routes complement changes to them. Awake
 * creates the body slot and one slot per backend object of type slot, keyed by slot id and kept in
 * creation order; the body texture load then sets Ratio, which is pushed to every slot.
 * InitComplementsOn applies the user's equipped complements and picks defaults for the rest, and
 * ToggleComplement switches a single complement. Both end in OnUpdatedSlots, which re-shows
 * defaults where slots were left empty and raises onSlotsUpdated. Texture loads are asynchronous,
 * so slots appear, and onSlotsUpdated fires again, as each load completes.
 */
using UnityEngine;
using System.Collections.Generic;

public class MannequinReferenceBehaviour : MonoBehaviour
{
    public delegate void OnSlotsUpdated(MannequinReferenceBehaviour mannequin);

    /// <summary>
    /// Raised after toggles and initialization, and again after each complement texture finishes
    /// loading; listeners such as the price label read TotalPrice from it.
    /// </summary>
    public OnSlotsUpdated onSlotsUpdated;
    public AvatarSlotConfiguratorBehaviour Configurator;
    public ColorPaletteBehaviour colorPalette;

    public AlbeRixGender Gender { get { return PerpetuousObjectBehaviour.Instance.Account.Gender; } }
    public float Ratio
    {
        get { return ratio; }
        // Assigning Ratio rescales every slot; before Awake builds the dictionary, only the field
        // is set.
        private set
        {
            ratio = value;
            if (null != slotToBehaviour)
            {
                lock (slotToBehaviour)
                {
                    foreach (var complementSlot in slotToBehaviour.Values)
                    {
                        complementSlot.Ratio = ratio;
                    }
                }
            }
        }
    }
    private float ratio;
    private Dictionary<string, AvatarSlotBehaviour> slotToBehaviour;
    private ICollection<BackendGameObjectInfo> initialComplements;

    public IEnumerable<BackendGameObjectInfo> InitialComplements { get { return initialComplements; } }

    /// <summary>
    /// Sums Price over all slots, body included, so only shown, unowned complements count.
    /// </summary>
    public float TotalPrice
    {
        get
        {
            var price = 0f;
            lock (slotToBehaviour)
            {
                foreach (var appliedComplement in slotToBehaviour)
                {
                    price += appliedComplement.Value.Price;
                }
            }

            return price;
        }
    }

    public AvatarSlotBehaviour BodySlot { get; private set; }
    public IEnumerable<AvatarSlotBehaviour> SlotsInOrder { get; private set; }

    void Awake()
    {
        ICollection<AvatarSlotBehaviour> slots = new LinkedList<AvatarSlotBehaviour>();
        slotToBehaviour = new Dictionary<string, AvatarSlotBehaviour>();
        initialComplements = new LinkedList<BackendGameObjectInfo>();

        #region body
        var gameObjects = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects;
        var bodyInfoPid = AlbeRixConsts.GetBodyProgId(Gender);
        var bodyInfo = gameObjects[bodyInfoPid];
        BodySlot = AvatarSlotBehaviour.InstanceNew(bodyInfo, this, transform.parent);
        slotToBehaviour[BodySlot.Slot] = BodySlot;
        slots.Add(BodySlot);
        initialComplements.Add(bodyInfo);

        var texturePath = bodyInfo.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarbody_url);
        // Fits the body texture inside this transform's local scale; e.g. a scale of 400x600 and a
        // texture of 800x1000 give ratios 0.5 and 0.6, and the smaller one, 0.5, keeps the whole
        // body inside.
        TextureCache.instance.LoadTexture(texturePath, delegate(Texture2D result) {
            if (null != result)
            {
                var ratioX = transform.localScale.x / (float)result.width;
                var ratioY = transform.localScale.y / (float)result.height;
                Ratio = Mathf.Min(ratioX, ratioY);
                BodySlot.Show(result, bodyInfo, Ratio);
            }
        });
        #endregion

        float totalDepth = 0.0f;
        var slotTypeString = AlbeRixGameObjectType.slot.ToString();
        foreach (var slotId in gameObjects.GetIdsByType(slotTypeString))
        {
            var slot = gameObjects[slotId];
            var behaviour = AvatarSlotBehaviour.InstanceNew(slot, this, transform.parent);
            slotToBehaviour[behaviour.Slot] = behaviour;
            slots.Add(behaviour);

            var pos = behaviour.transform.localPosition;
            // Each further slot gets a z one lower than the previous (-1, -2, ...) in GetIdsByType
            // order; the body's z is left as it is here.
            pos.z = totalDepth = totalDepth - 1;
            behaviour.transform.localPosition = pos;
        }

        SlotsInOrder = slots;

        if (null == Configurator) { throw new System.ArgumentNullException("Configurator"); }
        if (null == colorPalette) { throw new System.NullReferenceException("colorPalette"); }
    }

    void Start()
    {
        // The Configurator receives the slots in creation order, body first.
        Configurator.Init(SlotsInOrder);
    }

    /// <summary>
    /// Returns null for an unknown slot id instead of throwing.
    /// </summary>
    public AvatarSlotBehaviour this[string slot]
    {
        get
        {
            lock (slotToBehaviour)
            {
                return slotToBehaviour.ContainsKey(slot) ? slotToBehaviour[slot] : null;
            }
        }
    }

    /// <summary>
    /// Looks up the slot named in the complement's slot data.
    /// </summary>
    public AvatarSlotBehaviour this[BackendGameObjectInfo complement]
    {
        get
        {
            var slot = complement.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarcomplement_slot);
            return this[slot];
        }
    }

    /// <summary>
    /// Each equipped entity is shown through SetComplement, which hides its associated slots, and
    /// its saved scale, offset and color are applied at once. These survive the later asynchronous
    /// Show because Show keeps ScaledPercentage and MovedPixels. The equipped complement becomes
    /// that slot's ComplementDefault.
    /// </summary>
    public void InitComplementsOn(IEnumerable<BackendEntityObject> complementsOn)
    {
        var account = PerpetuousObjectBehaviour.Instance.Account;
        var gameObjects = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects;

        #region Walk through all complements already binded for user
        using (var complementOnEnumerator = complementsOn.GetEnumerator())
        {
            while (complementOnEnumerator.MoveNext())
            {
                var complementInfo = gameObjects[complementOnEnumerator.Current.Id];
                var slot = complementInfo.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarcomplement_slot);
                SetComplement(complementInfo, true);
                SetComplementInfo(slot, complementOnEnumerator.Current);
                initialComplements.Add(complementInfo);

                AvatarSlotBehaviour behaviour = null;
                lock (slotToBehaviour)
                {
                    behaviour = slotToBehaviour.ContainsKey(slot) ? slotToBehaviour[slot] : null;
                }

                if (null != behaviour)
                {
                    behaviour.ComplementDefault = complementInfo;
                }
            }
        }
        #endregion

        #region Apply defaults for slots left
        // Candidates for a default are slots that are not removable and received no equipped
        // complement above.
        var complementsDefault = new Dictionary<string, AvatarSlotBehaviour>();
        foreach (var kv in slotToBehaviour)
        {
            var slot = kv.Value;
            if (slot.Removible)
            {
                continue;
            }

            if (null != slot.ComplementDefault)
            {
                continue;
            }

            complementsDefault[slot.Slot] = slot;
        }

        if (0 < complementsDefault.Count)
        {
            var gender = account.Gender;
            var typeString = AlbeRixGameObjectType.avatarcomplement3.ToString();
            // Complements of type avatarcomplement3 marked as default for gender u or for the
            // account's gender fill those slots; when several match one slot, the last one
            // enumerated wins.
            foreach (var id in gameObjects.GetIdsByType(typeString))
            {
                var complement = gameObjects[id];
                var genderDefault = complement.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarcomplement_default, null);
                if (string.IsNullOrEmpty(genderDefault))
                {
                    continue;
                }

                AlbeRixGender parsed = AlbeRixGender.u;
                if (SecureEnum.TryParse<AlbeRixGender>(genderDefault, out parsed) && (AlbeRixGender.u == parsed || gender == parsed))
                {
                    var slot = complement.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarcomplement_slot, string.Empty);
                    if (complementsDefault.ContainsKey(slot))
                    {
                        complementsDefault[slot].ComplementDefault = complement;
                    }
                }
            }
        }
        #endregion
        #region Set defaults for user
        // The body's saved scale, offset and color come from the user's object for the body slot
        // info.
        var bodyInfo = account.GetUserObject(BodySlot.SlotInfo.Id);
        SetComplementInfo(BodySlot.Slot, bodyInfo);

        // Shows the defaults for every slot that is still empty, then notifies listeners.
        OnUpdatedSlots();
        #endregion
    }

    /// <summary>
    /// Choosing the complement already shown in its slot hides it; in any other case the new one is
    /// shown. A slot id the mannequin lacks falls through to Remove, which does nothing. Hiding a
    /// non-removable slot that has a default brings that default back through OnUpdatedSlots.
    /// </summary>
    public void ToggleComplement(BackendGameObjectInfo complement)
    {
        var slot = complement.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarcomplement_slot);
        BackendGameObjectInfo complementToSet = null;
        lock (slotToBehaviour)
        {
            if (slotToBehaviour.ContainsKey(slot))
            {
                var behaviourCurrent = slotToBehaviour[slot];

                if (behaviourCurrent.IsShown())
                {
                    if (behaviourCurrent.Complement.Id != complement.Id)
                    {
                        complementToSet = complement;
                    }
                }
                else
                {
                    complementToSet = complement;
                }
            }
        }

        if (null != complementToSet)
        {
            SetComplement(complementToSet);
        }
        else
        {
            Remove(slot);
        }

        OnUpdatedSlots();
    }

    /// <summary>
    /// Returns null without loading anything when the slot is unknown. The slot and its associated
    /// slots are hidden right away; the new complement appears only when its texture arrives, and a
    /// null texture leaves the slot hidden.
    /// </summary>
    private AvatarSlotBehaviour SetComplement(BackendGameObjectInfo complement, bool removeAssociated = true)
    {
        var slot = complement.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarcomplement_slot);

        AvatarSlotBehaviour slotBehaviour = null;
        lock (slotToBehaviour)
        {
            slotBehaviour = slotToBehaviour.ContainsKey(slot) ? slotToBehaviour[slot] : null;
            if (null == slotBehaviour)
            {
                return null;
            }

            #region Remove others wants to remove
            if (removeAssociated)
            {
                foreach (var removeSlot in slotBehaviour.ToAssociated)
                {
                    Remove(removeSlot);
                }
            }
            #endregion
        }

        var texturePath = complement.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarcomplement_url);
        TextureCache.instance.LoadTexture(texturePath, delegate(Texture2D result) {
            if (null == result) { return; }

            lock (slotToBehaviour)
            {
                // Slots flagged to use a model look up the model object named by the complement;
                // otherwise ShowModel receives null and clears the model.
                bool useModel = 1 == slotBehaviour.SlotInfo.GetExtraData<long>(AlbeRixGameObjectTypeInfo.slot_use_model);
                BackendGameObjectInfo modelInfo = null;
                if (useModel)
                {
                    var modelPid = complement.GetExtraData<string>(AlbeRixGameObjectTypeInfo.avatarcomplement_model);
                    modelInfo = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[modelPid];
                }
                slotBehaviour.Show(result, complement, Ratio);
                slotBehaviour.ShowModel(modelInfo);
                // Raised here too, so totals refresh once the load completes.
                if (null != onSlotsUpdated) { onSlotsUpdated(this); }
            }
        });

        return slotBehaviour;
    }

    /// <summary>
    /// Unknown slots are ignored. The defaults passed are scale 1, vertical offset 0 and white in
    /// HEX_ARGB form; the offset is added to the slot's existing MovedPixels through Move rather
    /// than replacing it.
    /// </summary>
    private void SetComplementInfo(string slot, BackendEntityObject entityObject)
    {
        AvatarSlotBehaviour slotBehaviour = null;
        lock (slotToBehaviour)
        {
            slotBehaviour = slotToBehaviour.ContainsKey(slot) ? slotToBehaviour[slot] : null;
        }
        if (null == slotBehaviour)
        {
            return;
        }

        var scale = (float)entityObject.GetExtraData<double>(AlbeRixEntityObjectTypeInfo.avatarcomplement_scale, new BackendGameObjectInfoConfig(1d));
        var moveY = (float)entityObject.GetExtraData<double>(AlbeRixEntityObjectTypeInfo.avatarcomplement_offsetY, new BackendGameObjectInfoConfig(0d));
        var colorString = entityObject.GetExtraData<string>(AlbeRixEntityObjectTypeInfo.avatarcomplement_color, new BackendGameObjectInfoConfig(ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Serialize(Color.white)));

        slotBehaviour.ScaleSet(scale);
        slotBehaviour.Move(new Vector2(0, moveY));
        slotBehaviour.SetColor(ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize(colorString));
    }

    /// <summary>
    /// Only hides the slot; its complement, scale and drag stay recorded for ShouldRestore and a
    /// later Show.
    /// </summary>
    void Remove(string slot)
    {
        if (slotToBehaviour.ContainsKey(slot))
        {
            var behaviour = slotToBehaviour[slot];
            behaviour.Hide();
        }
    }

    /// <summary>
    /// Restores defaults with removeAssociated set to false, so re-showing one default never hides
    /// another slot; slots are visited in SlotsInOrder order.
    /// </summary>
    void OnUpdatedSlots()
    {
        using (var enumerator = SlotsInOrder.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                if (null != enumerator.Current.ComplementDefault && enumerator.Current.ShouldRestore)
                {
                    SetComplement(enumerator.Current.ComplementDefault, false);
                }
            }
        }

        if (null != onSlotsUpdated)
        {
            onSlotsUpdated(this);
        }
    }
}
