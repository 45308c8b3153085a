/// <summary>
/// Changes a string, such as an URL escaper for URLBuilder.
/// </summary>
public delegate string StringModifier(string value);
