/*
 * A serializable entry inside a config group, keeping its type as enum text and its value as raw
 * text plus typed caches. It uses the same parse-on-set scheme as ConfigAssetItem but has no Group
 * type and no nested items. Setting Value parses the text by type and records TypeError on numeric
 * failures. Changing Type reparses the text and empties the radio list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ConfigAssetItemGroup {

    [SerializeField]
    public string Id;

    [SerializeField]
    private string type;

    [SerializeField]
    public String TypeError;

    [SerializeField]
    private String valueString;
    /// <summary>
    /// valueObject is not serialized, so it is null after loading until Value is set or
    /// GetValue&lt;T&gt; rebuilds it.
    /// </summary>
    private object valueObject;
    private Int32 valueInt;
    private Double valueDouble;

    [SerializeField]
    private Boolean valueBool;

    [SerializeField]
    private List<String> valueRadios;

    public ConfigAssetItemGroup () {
        Id = String.Empty;
        Type = ConfigAssetItemTypeInGroup.String;
        valueRadios = new List<String>();
    }

    public ConfigAssetItemTypeInGroup Type {
        // Parsed from the stored text on each access, with String passed as the default.
        get { return SecureEnum.Parse<ConfigAssetItemTypeInGroup>(typeof(ConfigAssetItemTypeInGroup), type, ConfigAssetItemTypeInGroup.String); }
        set {
            if (type != value.ToString()) {
                type = value.ToString();
                // Reparses the old text under the new type; in the constructor the text is null,
                // so it becomes an empty string.
                Value = valueString;
                ValueRadios = null;
            }
        }
    }

    public List<String> ValueRadios {
        get { return valueRadios; }
        set {
            // A null value clears the current list in place, then installs a fresh empty list.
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
            // Only Check yields a bool; other types yield the text or an empty string.
            if (Type == ConfigAssetItemTypeInGroup.Check) {
                obj = valueBool;
            } else {
                obj = (valueString == null) ? String.Empty : valueString;
            }
            return obj;
        }
        set {
            String typeError = String.Empty;
            object obj = null;
            valueString = (value == null) ? String.Empty : value.ToString();
            switch (Type) {
                case ConfigAssetItemTypeInGroup.String:
                    obj = valueString;
                    break;
                case ConfigAssetItemTypeInGroup.Decimal:
                    if (Double.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out valueDouble)) {
                        obj = valueDouble;
                    } else {
                        typeError = String.Format("Decimal not valid: {0}", valueString);
                    }
                    break;
                case ConfigAssetItemTypeInGroup.Integer:
                    // Int32.TryParse uses the current culture and integer style, so "2.0" fails
                    // and sets TypeError to "Integer not valid: 2.0".
                    if (Int32.TryParse(valueString, out valueInt)) {
                        obj = valueInt;
                    } else {
                        typeError = String.Format("Integer not valid: {0}", valueString);
                    }
                    break;
                case ConfigAssetItemTypeInGroup.Check:
                    // Text such as "true" or "False" parses regardless of case; other text sets
                    // valueBool to false with no error.
                    if (value is Boolean) {
                        valueBool = (Boolean)value;
                        obj = value;
                    } else if (Boolean.TryParse(valueString, out valueBool)) {
                        obj = valueBool;
                    }
                    break;
                case ConfigAssetItemTypeInGroup.Radio:
                    obj = valueString;
                    break;
            }
            // A failed parse leaves obj null, so the raw text is cached instead.
            if (obj != null) {
                valueObject = obj;
            } else {
                valueObject = valueString;
            }
            TypeError = typeError;
        }
    }

    public object GetValue () {
        return valueObject;
    }

    public T GetValue<T> () {
        object result = null;
        T def = default(T);
        if (valueObject == null) {
            Value = valueString;
        }
        try {
            // A mismatched or failed unboxing is caught, and default(T) is returned instead.
            result = (T)valueObject;
        } catch {
            result = null;
        }
        return (result != null) ? (T)result : def;
    }
}
