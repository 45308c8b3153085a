/*
 * Serializable data: a named palette and its ordered colour list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class ColorPalette
{
	public string Slots;
	public List<Color> Colours;
}
