/*
 * Holds two renderer objects together: a bubble and its portrait.
 */
using UnityEngine;
using Solrelix;

public class PortraitBubble
{
    public RendererObject m_bubble;
    public RendererObject m_portrait;
}
