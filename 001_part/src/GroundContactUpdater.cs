using System.Collections.Generic;
using System.Linq;
using Jewelcrafting.GemEffects.Glider;
using UnityEngine;

/// <summary>
/// Per-frame landing handler for a character: copies this frame's ground contact into the
/// last-ground fields, fires landing effects and applies fall damage.
/// </summary>
public static class GroundContactUpdater
{
	public static void UpdateGroundContact(Character @this, float dt)
	{
		// Runs before the contact check, so it can change the peak air altitude even on frames
		// spent in the air.
		DisableFallDamage.Prefix(@this, ref @this.m_maxAirAltitude);

		if (!@this.m_groundContact)
		{
			return;
		}
		@this.m_lastGroundCollider = @this.m_lowestContactCollider;
		@this.m_lastGroundNormal = @this.m_groundContactNormal;
		@this.m_lastGroundPoint = @this.m_groundContactPoint;
		@this.m_lastGroundBody = (@this.m_lastGroundCollider ? @this.m_lastGroundCollider.attachedRigidbody : null);
		// A non-player standing on a body in its own layer does not keep that body as its ground.
		if (!@this.IsPlayer() && @this.m_lastGroundBody != null && @this.m_lastGroundBody.gameObject.layer == @this.gameObject.layer)
		{
			@this.m_lastGroundCollider = null;
			@this.m_lastGroundBody = null;
		}
		// Fall height is the drop from peak altitude; a rise counts as zero.
		float num = Mathf.Max(0f, @this.m_maxAirAltitude - @this.transform.position.y);
		if (num > 0.8f && @this.m_onLand != null)
		{
			Vector3 vector = @this.m_lastGroundPoint;
			if (@this.InLiquid())
			{
				vector.y = @this.GetLiquidLevel();
			}
			@this.m_onLand(vector);
		}
		if (@this.IsPlayer() && num > ImpactfulSkills.patches.Jumping.FallDamagePatch.ModifyMinFallHeightForDamageBySkill(@this))
		{
			// 4 units or less gives 0 damage and 20 or more gives 100; a 12-unit fall gives 50.
			float num2 = Mathf.Clamp01((num - 4f) / 16f) * 100f;
			@this.m_seman.ModifyFallDamage(num2, ref num2);
			num2 = ImpactfulSkills.patches.Jumping.FallDamagePatch.ModifyFallDamageBySkill(num2, @this);
			if (num2 > 0f)
			{
				HitData hitData = new HitData();
				hitData.m_damage.m_damage = num2;
				hitData.m_point = @this.m_lastGroundPoint;
				hitData.m_dir = @this.m_lastGroundNormal;
				hitData.m_hitType = HitData.HitType.Fall;
				@this.Damage(hitData);
			}
		}
		@this.ResetGroundContact();
		@this.m_lastGroundTouch = 0f;
		// Resetting the peak to the current height starts the next fall from here.
		@this.m_maxAirAltitude = @this.transform.position.y;
		if (@this.IsPlayer() && Terminal.m_showTests)
		{
			Dictionary<string, string> testList = Terminal.m_testList;
			string text = "Player.CollisionLayer";
			Collider lastGroundCollider = Player.m_localPlayer.GetLastGroundCollider();
			testList[text] = (lastGroundCollider != null && lastGroundCollider ? LayerMask.LayerToName(lastGroundCollider.gameObject.layer) : "none");
		}
	}
}
