using UnityEngine;

[System.Serializable]
public struct SerializableMaterialProperties
{
	public float DynamicFriction;				//Coefficient of dynamic friction.
	public float StaticFriction;				//Coefficient of static friction.
	/// <summary>
	/// Sets how this friction merges with the other collider's friction on contact.
	/// </summary>
	public PhysicMaterialCombine FrictionCombine;
	public float Bounciness;					//Bouncingness.
	public PhysicMaterialCombine BounceCombine;
}
