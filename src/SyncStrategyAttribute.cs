/*
 * Attribute for a single field carrying a PlayerValue sync strategy, fixed when the attribute is
 * constructed.
 */
using System;
using UnityEngine;

[System.Serializable, AttributeUsage(AttributeTargets.Field, AllowMultiple=false)]
public class SyncStrategyAttribute : Attribute {

	public SyncStrategyAttribute(PlayerValue.SyncStrategy strategy) {
		this.strategy = strategy;
	}

	public PlayerValue.SyncStrategy strategy { get; private set; }
}
