/*
 * Sets Target and each entry of Targets active or inactive from a series of checks. Compiler and
 * feature rules run first, and the first one that fails hides the targets. A blank ID then shows
 * them; otherwise the bound value is read as a bool, or as shown when non-blank, and flipped by
 * Inverse.
 */
using Assets.Scripts.Compiler;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Binder_Visibility : Binder_Base
{
	public Compilers Compiler;
	public Compilers HasNotCompiler;
	public bool IsMegaNeo;
	public TargetPlatformFeatures Feature;
	public List<TargetPlatformFeatures> HasNotFeatures;
	public bool Inverse;
	public GameObject Target;
	public GameObject[] Targets;

	public override void RefreshUI()
	{
		if (Compiler != Compilers.All)
		{
			// With no project loaded this rule can't be checked, so the current state is left
			// unchanged.
			if (ProjectManager.ProjectContainer == null)
				return;
			if (Compiler != Manager.Compiler)
			{
				SetVisibility(false);
				return;
			}
		}
		if (IsMegaNeo)
		{
			if (ProjectManager.ProjectContainer == null)
				return;
			if (!Manager.Compiler.IsMegaNeo())
            {
				SetVisibility(false);
				return;
			}
		}
		if (HasNotCompiler != Compilers.All)
		{
			if (ProjectManager.ProjectContainer == null)
				return;
			if (HasNotCompiler == Manager.Compiler)
			{
				SetVisibility(false);
				return;
			}
		}

		if (Feature != TargetPlatformFeatures.none)
		{
			if (ProjectManager.ProjectContainer == null)
				return;
			if (!ProjectManager.ProjectContainer.HasFeature(Feature))
			{
				SetVisibility(false);
				return;
			}
		}
		foreach (var feature in HasNotFeatures)
		{
			if (ProjectManager.ProjectContainer == null)
				return;
			if (ProjectManager.ProjectContainer.HasFeature(feature))
			{
				SetVisibility(false);
				return;
			}
		}

		if (string.IsNullOrWhiteSpace(ID))
		{
			SetVisibility(true);
			return;
		}

		var boundValue = BoundValue;
		if (!bool.TryParse(boundValue, out bool isVisible))
			isVisible = !string.IsNullOrWhiteSpace(boundValue);

		if (!Inverse)
			SetVisibility(isVisible);
		else
			SetVisibility(!isVisible);
	}

	private void SetVisibility(bool value)
	{
		if(Target)
			Target.gameObject.SetActive(value);
		foreach(var target in Targets)
        {
			// A null entry in Targets throws with this object's name, whereas a null Target is
			// skipped.
			if (target == null)
				throw new Exception("Binder visibility error: " + name);
			target.gameObject.SetActive(value);
		}
	}
}
