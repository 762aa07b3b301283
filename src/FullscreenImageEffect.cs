/*
 * Post-processes each camera image in the editor and at runtime by blitting it through a material
 * built from the assigned shader, with the effect chosen by the _ColorMode float. Start builds the
 * material, and OnRenderImage rebuilds it if it is missing, as after OnDisable destroyed it.
 * Without a shader, both methods disable the component.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class FullscreenImageEffect : MonoBehaviour
{
    public Shader m_shader;
    public FullscreenImageEffectMode m_mode;

    private Material m_material;

    // Creates a private material used to the effect
    public void Start()
    {
        if (m_shader)
        {
            m_material = new Material(m_shader);
            m_material.name = "ImageEffectMaterial";
            // HideAndDontSave keeps the material out of the scene and unsaved, so OnDisable has to
            // destroy it explicitly.
            m_material.hideFlags = HideFlags.HideAndDontSave;
        }
        else
        {
            Debug.LogWarning(gameObject.name + ": Shader is not assigned. Disabling image effect.", gameObject);
            enabled = false;
        }
    }

    // Postprocess the image
    public void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        if (m_shader && !m_material)
        {
            Start();
        }
        if (m_shader && m_material)
        {
            // The _ColorMode values are not in case order here: GRAYSCALE sends 3 and the
            // colorblind test sends 2. Any new enum value needs a case or the default throws.
            switch (m_mode)
            {
                case FullscreenImageEffectMode.NORMAL:
                    m_material.SetFloat("_ColorMode", 1.0f);
                    break;
                case FullscreenImageEffectMode.GRAYSCALE:
                    m_material.SetFloat("_ColorMode", 3.0f);
                    break;
                case FullscreenImageEffectMode.RED_GREEN_COLORBLIND_TEST:
                    m_material.SetFloat("_ColorMode", 2.0f);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            Graphics.Blit(src, dst, m_material);
        }
        else
        {
            // The frame is still copied through unchanged, so camera output is not lost while the
            // component disables itself.
            Graphics.Blit(src, dst);
            Debug.LogWarning(gameObject.name + ": Shader is not assigned. Disabling image effect.", gameObject);
            enabled = false;
        }
    }

    // Destroys the private material
    public void OnDisable()
    {
        if (m_material)
        {
            DestroyImmediate(m_material);
        }
    }
}
