using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A plant's own copies of its shared materials, one per shared material, so that colouring,
/// tinting and the body transform set on them leave the shared assets alone. Copies of the
/// keep-original mouth material take the original colour set instead of the plant's. (PottedPlant
/// keeps a cache of its own for its segments and pot.)
/// </summary>
public class MaterialCache
{
	private Dictionary<Material, Material> _materials;

	private Color32[] _colorSet;

	private Color32[] _originalColorSet;

	private int _color1ID;

	private int _color2ID;

	private int _color3ID;

	private int _color4ID;

	private int _tintColorID;

	private int _tintAmountID;

	private int _tintStartID;

	private int _greenTintAmountMultiplierID;

	private int _plantTRSID;

	public MaterialCache()
	{
		_materials = new Dictionary<Material, Material>();
		_color1ID = Shader.PropertyToID("_Color1");
		_color2ID = Shader.PropertyToID("_Color2");
		_color3ID = Shader.PropertyToID("_Color3");
		_color4ID = Shader.PropertyToID("_Color4");
		_tintColorID = Shader.PropertyToID("_TintColor");
		_tintAmountID = Shader.PropertyToID("_TintAmount");
		_tintStartID = Shader.PropertyToID("_TintStart");
		_greenTintAmountMultiplierID = Shader.PropertyToID("_GreenTintAmountMultiplier");
		_plantTRSID = Shader.PropertyToID("_PlantTRS");
	}

	public Material Get(Material sharedMaterial)
	{
		if (sharedMaterial == null)
		{
			return null;
		}
		Material material;
		if (!_materials.TryGetValue(sharedMaterial, out material))
		{
			material = new Material(sharedMaterial);
			if (_colorSet != null)
			{
				SetColorSetOnMaterial(material, _colorSet, _originalColorSet);
			}
			_materials.Add(sharedMaterial, material);
		}
		return material;
	}

	public void SetColorSet(Color32[] colorSet, Color32[] originalColorSet)
	{
		_colorSet = colorSet;
		_originalColorSet = originalColorSet;
		foreach (Material material in _materials.Values)
		{
			SetColorSetOnMaterial(material, colorSet, originalColorSet);
		}
	}

	private void SetColorSetOnMaterial(Material material, Color32[] colorSet, Color32[] originalColorSet)
	{
		Color32[] colors = colorSet;
		if (material.name.Equals(SingleBehaviour<MaterialHub>.Instance.mouthKeepOriginalColorsMaterial.name, StringComparison.Ordinal))
		{
			colors = originalColorSet;
		}
		material.SetColor(_color1ID, colors[0]);
		material.SetColor(_color2ID, colors[1]);
		material.SetColor(_color3ID, colors[2]);
		material.SetColor(_color4ID, colors[3]);
	}

	public void SetTint(Color color, float amount, float tintStart, float greenTintAmountMultiplier)
	{
		foreach (Material material in _materials.Values)
		{
			material.SetColor(_tintColorID, color);
			material.SetFloat(_tintAmountID, amount);
			material.SetFloat(_tintStartID, tintStart);
			material.SetFloat(_greenTintAmountMultiplierID, greenTintAmountMultiplier);
		}
	}

	/// <summary>
	/// The matrix from world space into the plant body's space, for shaders that work there.
	/// </summary>
	public void SetTRS(Matrix4x4 trs)
	{
		foreach (Material material in _materials.Values)
		{
			material.SetMatrix(_plantTRSID, trs);
		}
	}
}
