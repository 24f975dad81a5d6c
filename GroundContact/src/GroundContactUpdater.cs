/*
 * Handles a character's landing. It first passes the peak air altitude by ref to
 * DisableFallDamage.Prefix. Only while m_groundContact is set does it go on: it copies the current
 * contact into the last-ground fields, calls the landing callback, applies fall damage to players
 * and clears the contact. m_maxAirAltitude is the state shared across calls: the fall height is
 * that peak minus the current y, and the peak is reset to the current y once a landing is handled.
 */
using Jewelcrafting.GemEffects.Glider;
using UnityEngine;

public static class GroundContactUpdater
{
	public static void UpdateGroundContact(Character character, float dt)
	{
		// This runs before the contact check, so the altitude is passed on every call, even while
		// airborne.
		DisableFallDamage.Prefix(character, ref character.m_maxAirAltitude);

		if (!character.m_groundContact)
		{
			return;
		}
		character.m_lastGroundCollider = character.m_lowestContactCollider;
		character.m_lastGroundNormal = character.m_groundContactNormal;
		character.m_lastGroundPoint = character.m_groundContactPoint;
		character.m_lastGroundBody = (character.m_lastGroundCollider ? character.m_lastGroundCollider.attachedRigidbody : null);
		// A non-player standing on a rigidbody in its own layer keeps no last ground collider or
		// body.
		if (!character.IsPlayer() && character.m_lastGroundBody != null && character.m_lastGroundBody.gameObject.layer == character.gameObject.layer)
		{
			character.m_lastGroundCollider = null;
			character.m_lastGroundBody = null;
		}
		// The height is clamped at 0, so landing above the recorded peak counts as no fall.
		float fallHeight = Mathf.Max(0f, character.m_maxAirAltitude - character.transform.position.y);
		if (fallHeight > 0.8f && character.m_onLand != null)
		{
			Vector3 landPoint = character.m_lastGroundPoint;
			if (character.InLiquid())
			{
				landPoint.y = character.GetLiquidLevel();
			}
			character.m_onLand(landPoint);
		}
		if (character.IsPlayer() && fallHeight > ImpactfulSkills.patches.Jumping.FallDamagePatch.ModifyMinFallHeightForDamageBySkill(character))
		{
			// Damage grows linearly from 0 at a 4-unit drop to 100 at 20 and stays at 100 above
			// that. For example, a 12-unit drop gives (12-4)/16*100 = 50.
			float fallDamage = Mathf.Clamp01((fallHeight - 4f) / 16f) * 100f;
			// The same value goes in both by value and by ref, so status effects can scale it in
			// place.
			character.m_seman.ModifyFallDamage(fallDamage, ref fallDamage);
			fallDamage = ImpactfulSkills.patches.Jumping.FallDamagePatch.ModifyFallDamageBySkill(fallDamage, character);
			if (fallDamage > 0f)
			{
				HitData hitData = new HitData();
				hitData.m_damage.m_damage = fallDamage;
				hitData.m_point = character.m_lastGroundPoint;
				hitData.m_dir = character.m_lastGroundNormal;
				hitData.m_hitType = HitData.HitType.Fall;
				character.Damage(hitData);
			}
		}
		character.ResetGroundContact();
		character.m_lastGroundTouch = 0f;
		// Resetting the peak here means the next fall is measured from this landing.
		character.m_maxAirAltitude = character.transform.position.y;
		if (character.IsPlayer() && Terminal.m_showTests)
		{
			Collider lastGroundCollider = Player.m_localPlayer.GetLastGroundCollider();
			Terminal.m_testList["Player.CollisionLayer"] = (lastGroundCollider ? LayerMask.LayerToName(lastGroundCollider.gameObject.layer) : "none");
		}
	}
}
