/*
 * Groups the state of one animated model as a mutable struct: instance data, two renderer objects,
 * scale, mirroring, five Vector3 colors and a Vector2i position. Copies carry every field, and
 * writing to a copy leaves the original unchanged.
 */
using UnityEngine;

using Solrelix;
using GLib;

internal struct AnimModelTest {
	public AnimModelInstanceData m_animModelInstanceData;
	public RendererObject m_animModelRendererObject;
	public RendererObject m_animModelRendererObjectOutline;
	public float m_scale;
	public bool m_mirrored;
	public Vector3 m_colorHairHSV;
	public Vector3 m_colorSkinHSV;
	public Vector3 m_colorClothesCoat;
	public Vector3 m_colorClothesTop;
	public Vector3 m_colorClothesPants;
	public Vector2i m_position;
}
