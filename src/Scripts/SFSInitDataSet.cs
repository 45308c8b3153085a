/*
 * Describes setup data as parallel sequences of keys, value types, defaults and mandatory flags.
 */
using System;
using System.Collections.Generic;

public abstract class SFSInitDataSet
{
    public abstract IEnumerable< object > GetKeys();
    public abstract IEnumerable< Type > GetTypes();
    public abstract IEnumerable< object > GetDefaults();
    public abstract IEnumerable< bool > GetMandatories();
}
