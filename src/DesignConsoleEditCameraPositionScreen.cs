/*
 * Builds a design-console screen that edits the position module of one camera entry in
 * GameplayConfigurationConstants.Instance.CameraSettings. A selection grid picks the module kind,
 * and CreateCameraPosition installs a module kept per kind, so switching away and back restores
 * the same instance with its edits. Each control group is shown only while the live Position is of
 * its kind. Every getter and setter reads Position afresh, so the controls act on whichever module
 * is installed at that moment. The target buttons push a target editor whose callback stores the
 * chosen target on the current module.
 */
using System;
using UnityEngine;

public class DesignConsoleEditCameraPositionScreen : DesignConsoleScreen
{
	/// <summary>
	/// The member order matters: grid index i is cast straight to this enum, and the same integer
	/// indexes createdModules, so the names from Enum.GetNames line up with both.
	/// </summary>
	private enum PositionType
	{
		Fixed,
		Chase,
		ChaseBehind,
		Orbit,
	}
	
	/// <summary>
	/// Slider ranges for positions. Y starts at 0, so height sliders cannot go below the ground
	/// plane, while X and Z are centred on zero.
	/// </summary>
	private const float MinX = -30, MaxX = 30, MinY = 0, MaxY = 25, MinZ = -15, MaxZ = 15;
	
	private int cameraIndex;
	/// <summary>
	/// One slot per PositionType, four in all, filled lazily by CreateCameraPosition. A slot keeps
	/// its module for the screen's lifetime even after the camera switches to another kind.
	/// </summary>
	private CameraPositionModule[] createdModules = new CameraPositionModule[Enum.GetValues(typeof(PositionType)).Length];
	
	/// <summary>
	/// The C# evaluation order matters in the next statement: the array index is computed before
	/// the right side. If Position matches no known kind, GetCameraType first installs a new Fixed
	/// module, and that fresh module is what gets read and stored in slot 0.
	/// </summary>
	public DesignConsoleEditCameraPositionScreen(int cameraIndex) : base("Edit " + DesignConsoleEditCameraScreen.GetCameraName(cameraIndex) + " position")
	{
		this.cameraIndex = cameraIndex;
		
		// Make sure we restore the initial module if it's changed.
		createdModules[(int)GetCameraType()] = GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position;
		
		// The callback only swaps modules. Control groups below re-check their predicates on
		// display, so the visible sliders follow the new kind without rebuilding the screen.
		AddSelectionGrid(null, (int)GetCameraType(), Enum.GetNames(typeof(PositionType)), delegate(int i)
		{
			CreateCameraPosition((PositionType)i);
		},
		2);
		
		// Unlike the other groups, this one tests GetCameraType rather than a type check.
		// Evaluating it can therefore install a Fixed module when Position has no recognised kind.
		AddGroup(delegate { return GetCameraType() == PositionType.Fixed; },
			new DesignConsoleSliderControl("X", MinX, MaxX, delegate { return ((CameraPositionModuleFixed)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).FixedLocation.x; },
			delegate(float f){ ((CameraPositionModuleFixed)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).FixedLocation.x = f; }, null),
			new DesignConsoleSliderControl("Y", MinY, MaxY, delegate { return ((CameraPositionModuleFixed)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).FixedLocation.y; },
			delegate(float f){ ((CameraPositionModuleFixed)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).FixedLocation.y = f; }, null),
			new DesignConsoleSliderControl("Z", MinZ, MaxZ, delegate { return ((CameraPositionModuleFixed)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).FixedLocation.z; },
			delegate(float f){ ((CameraPositionModuleFixed)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).FixedLocation.z = f; }, null)
		);
		
		// The nested group shows the Start X/Y/Z sliders only while StartAtFixedPosition is on.
		// Its predicate and sliders are evaluated only when this outer group's check passes, so
		// their casts run against a chase module.
		AddGroup(
			delegate{ return GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position is CameraPositionModuleChase; },
			new DesignConsoleToggleControl("Start at fixed location", delegate{ return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).StartAtFixedPosition;},
				delegate(bool b){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).StartAtFixedPosition = b;}),
			
			new DesignConsoleControlGroup(
				delegate{ return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).StartAtFixedPosition; },
				new DesignConsoleSliderControl("Start X", MinX, MaxX, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).InitialPosition.x; },
					delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).InitialPosition.x = f; }, null),
				new DesignConsoleSliderControl("Start Y", MinY, MaxY, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).InitialPosition.y; },
					delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).InitialPosition.y = f; }, null),
				new DesignConsoleSliderControl("Start Z", MinZ, MaxZ, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).InitialPosition.z; },
					delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).InitialPosition.z = f; }, null)
			),
			
			new DesignConsoleSliderControl("Max Speed", 0, 100, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).MaxSpeed; },
			delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).MaxSpeed = f; }, null),
			new DesignConsoleSliderControl("Time to Catch", .01f, 3, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).SmoothTime; },
			delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).SmoothTime = f; }, null),
			new DesignConsoleSliderControl("Follow distance", .01f, 10, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).FollowDistance; },
			delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).FollowDistance = f; }, null),
			new DesignConsoleSliderControl("Ideal Camera Height", MinY, MaxY, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).IdealCameraHeight; },
			delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).IdealCameraHeight = f; }, null),
			new DesignConsoleSliderControl("FixedHeightAboveTarget", -5f, 5f, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).FixedHeightAboveTarget; },
			delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).FixedHeightAboveTarget = f; }, null),
			new DesignConsoleSliderControl("TransitionPeriodStart", MinY, MaxY, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).TransitionPeriodStart; },
			delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).TransitionPeriodStart = f; }, null),
			new DesignConsoleSliderControl("TransitionPeriodEnd", MinY, MaxY, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).TransitionPeriodEnd; },
			delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).TransitionPeriodEnd = f; }, null),
			new DesignConsoleSliderControl("Camera Boundary X", 0, MaxX, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).Boundaries.y; },
			delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).Boundaries.y = f; }, null),
			new DesignConsoleSliderControl("Camera Boundary Z", 0, MaxZ, delegate { return ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).Boundaries.x; },
			delegate(float f){ ((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).Boundaries.x = f; }, null),
			new DesignConsoleButtonControl("Set Chase Target", SetChaseTarget, null)
		);
		
		// Only the behind-target is editable here. Whether the chase sliders above also appear for
		// this kind depends on how the outer group's type check treats this class.
		AddGroup(
			delegate{ return GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position is CameraPositionModuleChaseBehind; },
			new DesignConsoleButtonControl("Set Target Behind Target", SetChaseBehindTarget, null)
		);
		
		// Orbit controls are shown only while Position is an orbit module. A module created fresh
		// by CreateCameraPosition starts with that type's own defaults, since nothing is copied
		// into it.
		AddGroup(
			delegate{ return GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position is CameraPositionModuleOrbit; },
			new DesignConsoleSliderControl("Camera Height", MinY, MaxY, delegate { return ((CameraPositionModuleOrbit)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).CameraHeight; },
			delegate(float f){ ((CameraPositionModuleOrbit)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).CameraHeight = f; }, null),
			new DesignConsoleSliderControl("Orbit Distance", 0, 10, delegate { return ((CameraPositionModuleOrbit)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).OrbitDistance; },
			delegate(float f){ ((CameraPositionModuleOrbit)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).OrbitDistance = f; }, null),
			new DesignConsoleSliderControl("Orbit Speed", 0, 3, delegate { return ((CameraPositionModuleOrbit)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).OrbitSpeed; },
			delegate(float f){ ((CameraPositionModuleOrbit)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).OrbitSpeed = f; }, null),
			new DesignConsoleButtonControl("Set Object to Orbit", SetOrbitCenter, null)
		);
	}
	
	/// <summary>
	/// Tests run Orbit, ChaseBehind, Chase, Fixed and the first match wins. If one module class
	/// derives from another, the derived check must stay ahead of its base, or the derived kind
	/// would be reported as the base.
	/// </summary>
	private PositionType GetCameraType()
	{
		if (GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position is CameraPositionModuleOrbit)
		{
			return PositionType.Orbit;
		}
		if (GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position is CameraPositionModuleChaseBehind)
		{
			return PositionType.ChaseBehind;
		}
		if (GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position is CameraPositionModuleChase)
		{
			return PositionType.Chase;
		}
		if (GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position is CameraPositionModuleFixed)
		{
			return PositionType.Fixed;
		}
		
		// Fallback for a Position of no known kind, null included: a Fixed module is installed as
		// a side effect, so callers always get a kind that matches the live Position afterwards.
		CreateCameraPosition(PositionType.Fixed);
		return PositionType.Fixed;
	}
	
	/// <summary>
	/// Creates a module for the given kind only the first time, then always assigns the cached one.
	/// For example, if a camera starts as Chase and the user picks ChaseBehind, a new ChaseBehind
	/// module is built from the Chase settings. Picking Chase again restores the original Chase
	/// instance, not a copy of the later edits.
	/// </summary>
	private void CreateCameraPosition(PositionType type)
	{
		if (createdModules[(int)type] == null)
		{
			CameraPositionModule newModule = null;
			
			switch (type)
			{
				case PositionType.Fixed:
					newModule = new CameraPositionModuleFixed();
					break;
				case PositionType.Chase:
					newModule = new CameraPositionModuleChase();
					// Seeding happens only when the other chase kind already has a slot, either
					// from the constructor or from an earlier switch. Otherwise the new module
					// keeps its defaults.
					if (createdModules[(int)PositionType.ChaseBehind] != null)
					{
						var oldModule = (CameraPositionModuleChaseBehind)createdModules[(int)PositionType.ChaseBehind];
						var newChaseModule = (CameraPositionModuleChase)newModule;
						
						newChaseModule.StartAtFixedPosition = oldModule.StartAtFixedPosition;
						newChaseModule.IdealCameraHeight = oldModule.IdealCameraHeight;
						newChaseModule.FixedHeightAboveTarget = oldModule.FixedHeightAboveTarget;
						newChaseModule.TransitionPeriodStart = oldModule.TransitionPeriodStart;
						newChaseModule.TransitionPeriodEnd = oldModule.TransitionPeriodEnd;
						newChaseModule.ChaseTarget = oldModule.ChaseTarget;
						newChaseModule.FollowDistance = oldModule.FollowDistance;
						newChaseModule.InitialPosition = oldModule.InitialPosition;
						newChaseModule.MaxSpeed = oldModule.MaxSpeed;
						newChaseModule.SmoothTime = oldModule.SmoothTime;
					}
					break;
				case PositionType.ChaseBehind:
					newModule = new CameraPositionModuleChaseBehind();
					// Mirror of the Chase case: the shared chase settings move from the cached
					// Chase module into the new ChaseBehind one, but only on its first creation.
					if (createdModules[(int)PositionType.Chase] != null)
					{
						var oldModule = (CameraPositionModuleChase)createdModules[(int)PositionType.Chase];
						var newChaseModule = (CameraPositionModuleChaseBehind)newModule;
						
						newChaseModule.StartAtFixedPosition = oldModule.StartAtFixedPosition;
						newChaseModule.IdealCameraHeight = oldModule.IdealCameraHeight;
						newChaseModule.FixedHeightAboveTarget = oldModule.FixedHeightAboveTarget;
						newChaseModule.TransitionPeriodStart = oldModule.TransitionPeriodStart;
						newChaseModule.TransitionPeriodEnd = oldModule.TransitionPeriodEnd;
						newChaseModule.ChaseTarget = oldModule.ChaseTarget;
						newChaseModule.FollowDistance = oldModule.FollowDistance;
						newChaseModule.InitialPosition = oldModule.InitialPosition;
						newChaseModule.MaxSpeed = oldModule.MaxSpeed;
						newChaseModule.SmoothTime = oldModule.SmoothTime;
					}
					break;
				case PositionType.Orbit:
					newModule = new CameraPositionModuleOrbit();
					break;
			}
			
			createdModules[(int)type] = newModule;
		}
		
		// Runs for both new and cached modules, so selecting the current kind re-assigns the same
		// instance and leaves its values unchanged.
		GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position = createdModules[(int)type];
	}
	
	/// <summary>
	/// The callback looks up Position again when it runs rather than capturing the module seen at
	/// push time, so the target is stored on whatever module is installed when the target screen
	/// reports back.
	/// </summary>
	void SetChaseTarget(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleEditCameraTargetScreen(((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).ChaseTarget, delegate(CameraTargetModule m)
		{
			((CameraPositionModuleChase)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).ChaseTarget = m;
		}));
	}
	
	void SetChaseBehindTarget(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleEditCameraTargetScreen(((CameraPositionModuleChaseBehind)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).TargetBehindChaseTarget, delegate(CameraTargetModule m)
		{
			((CameraPositionModuleChaseBehind)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).TargetBehindChaseTarget = m;
		}));
	}
	
	/// <summary>
	/// Same pattern as SetChaseTarget: the current OrbitCenter seeds the target screen, and the
	/// callback writes the chosen target back through a fresh lookup.
	/// </summary>
	void SetOrbitCenter(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleEditCameraTargetScreen(((CameraPositionModuleOrbit)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).OrbitCenter, delegate(CameraTargetModule m)
		{
			((CameraPositionModuleOrbit)GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex].Position).OrbitCenter = m;
		}));
	}
}
