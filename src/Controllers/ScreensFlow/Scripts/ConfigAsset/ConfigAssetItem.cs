/*
 * A serializable config entry that stores its type as enum text and its value as raw text plus
 * typed caches. Setting Value parses the text according to Type, fills valueObject, and sets
 * TypeError when an Integer or Decimal parse fails. Changing Type reparses the stored text and
 * empties the radio and group lists. GetValue<T> casts the cached object and rebuilds it from the
 * text when it is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ConfigAssetItem {

    [SerializeField]
    public string Id;

    [SerializeField]
    private string type;

    [SerializeField]
    public String TypeError;

    [SerializeField]
    private String valueString;
    /// <summary>
    /// valueObject has no SerializeField, so after Unity deserializes the item it is null until
    /// GetValue&lt;T&gt; or the Value setter rebuilds it.
    /// </summary>
    private object valueObject;
    private Int32 valueInt;
    private Double valueDouble;

    [SerializeField]
    private Boolean valueBool;

    [SerializeField]
    private List<ConfigAssetItemGroup> groupItems;
    
    [SerializeField]
    private List<String> valueRadios;

    public ConfigAssetItem() {
        Id = String.Empty;
        Type = ConfigAssetItemType.String;
        valueRadios = new List<String>();
        groupItems = new List<ConfigAssetItemGroup>();
    }

    public ConfigAssetItemType Type {
        // The stored text is parsed on every read, with String passed as the default type.
        get { return SecureEnum.Parse<ConfigAssetItemType>(typeof(ConfigAssetItemType), type, ConfigAssetItemType.String); }
        set {
            if (type != value.ToString()) {
                type = value.ToString();
                // Reparses the existing text under the new type, so "12" becomes an int 12 when
                // the type switches to Integer.
                Value = valueString;
                ValueRadios = null;
                GroupItems = null;
            }
        }
    }

    public List<ConfigAssetItemGroup> GroupItems {
        get { return groupItems; }
        set {
            // A null value empties the old list in place before a new list replaces it, so any
            // other holder of the old list also sees it cleared.
            if (value == null && groupItems != null) {
                groupItems.Clear();
            }
            if (value == null) {
                groupItems = new List<ConfigAssetItemGroup>();
            } else {
                groupItems = value;
            }
        }
    }

    public List<String> ValueRadios {
        get { return valueRadios; }
        set {
            if (value == null && valueRadios != null) {
                valueRadios.Clear();
            }
            if (value == null) {
                valueRadios = new List<String>();
            } else {
                valueRadios = value;
            }
        }
    }

    public object Value {
        get {
            object obj = null;
            // Check and Group return the bool; every other type returns the raw text, never null.
            if (Type == ConfigAssetItemType.Check || Type == ConfigAssetItemType.Group) {
                obj = valueBool;
            } else {
                obj = (valueString == null) ? String.Empty : valueString;
            }
            return obj;
        }
        set {
            String typeError = String.Empty;
            object obj = null;
            // The raw text is always stored first, so it survives even when the parse below fails.
            valueString = (value == null) ? String.Empty : value.ToString();
            switch (Type) {
                case ConfigAssetItemType.String:
                    obj = valueString;
                    break;
                case ConfigAssetItemType.Decimal:
                    // Uses the invariant culture with Float style: "1.5" parses, while "1,5" fails
                    // and sets TypeError to "Decimal not valid: 1,5".
                    if (Double.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out valueDouble)) {
                        obj = valueDouble;
                    } else {
                        typeError = String.Format("Decimal not valid: {0}", valueString);
                    }
                    break;
                case ConfigAssetItemType.Integer:
                    if (Int32.TryParse(valueString, out valueInt)) {
                        obj = valueInt;
                    } else {
                        typeError = String.Format("Integer not valid: {0}", valueString);
                    }
                    break;
                case ConfigAssetItemType.Check:
                    // A bool is stored as is; text that does not parse sets valueBool to false and
                    // raises no TypeError.
                    if (value is Boolean) {
                        valueBool = (Boolean)value;
                        obj = value;
                    } else if (Boolean.TryParse(valueString, out valueBool)) {
                        obj = valueBool;
                    }
                    break;
                case ConfigAssetItemType.Radio:
                    obj = valueString;
                    break;
                case ConfigAssetItemType.Group:
                    if (value is Boolean) {
                        valueBool = (Boolean)value;
                        obj = value;
                    } else if (Boolean.TryParse(valueString, out valueBool)) {
                        obj = valueBool;
                    }
                    break;
            }
            // When a parse fails, valueObject holds the text instead, so a later GetValue<int>()
            // fails the cast and returns 0.
            if (obj != null) {
                valueObject = obj;
            } else {
                valueObject = valueString;
            }
            TypeError = typeError;
        }
    }

    public object GetValue() {
        return valueObject;
    }

    public T GetValue<T>() {
        object result = null;
        T def = default(T);
        if (valueObject == null) {
            Value = valueString;
        }
        try {
            // This is an unboxing cast, so the type must match exactly: an Integer item read with
            // GetValue<double>() throws, the exception is caught, and 0.0 is returned.
            result = (T)valueObject;
        } catch {
            result = null;
        }
        return (result != null) ? (T)result : def;
    }

    /// <summary>
    /// Setting Type first may clear the radios before the group's radios are appended. If the type
    /// did not change, the existing radios are kept and the group's radios are added after them.
    /// The group's Value getter supplies a bool for Check and text otherwise.
    /// </summary>
    public void ConvertItemGroupToItem(ConfigAssetItemGroup itemGroup) {
        Id = itemGroup.Id;
        Type = SecureEnum.Parse<ConfigAssetItemType>(typeof(ConfigAssetItemType), itemGroup.Type.ToString(), ConfigAssetItemType.String);
        valueRadios.AddRange(itemGroup.ValueRadios);
        Value = itemGroup.Value;
    }
}
