/*
 * Pools ProxySpheroidBodyTarget objects through weak references in one lazily created instance,
 * and lends them to ProxySpheroidBody objects. Targets join the pool when parsed and leave it when
 * disposed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EcmaScript;
using Common.Xml;
using Explorer.Camera;
using CubeSphere;

namespace Explorer.Objects
{
	public class ProxySpheroidBodyManager
	{
		List<WeakComponent> targets;

		private ProxySpheroidBodyManager ()
		{
			targets = new List<WeakComponent>();
		}

		private static ProxySpheroidBodyManager instance = null;
		public static ProxySpheroidBodyManager Get()
		{
			if (instance == null)
			{
				instance = new ProxySpheroidBodyManager();
			}
			return instance;
		}

		public void AddProxy(ProxySpheroidBodyTarget target)
		{
			bool exists = false;
			foreach (WeakComponent weakComponent in targets)
			{
				// Only live entries are compared, so a target already present is not added twice.
				if (weakComponent.isGood && weakComponent.Target == (object)target)
				{
					exists = true;
				}
			}
			if (!exists)
			{
				targets.Add((WeakComponent)(Component)target);
			}
		}
		
		public void RemoveProxy(ProxySpheroidBodyTarget target)
		{
			if (target.proxy != null)
			{
				Unassign(target);
			}

			foreach (WeakComponent weakComponent in targets)
			{
				if (weakComponent.isGood && weakComponent.Target == (object)target)
				{
					targets.Remove(weakComponent);
					break;
				}
			}
		}

		/// <summary>
		/// Prefers a free target. Failing that, it takes one from a proxy whose parent is not
		/// visible at all, and throws when neither exists.
		/// </summary>
		public ProxySpheroidBodyTarget AssignProxy(ProxySpheroidBody source)
		{
			foreach (WeakComponent weakComponent in targets)
			{
				if (weakComponent.isGood)
				{
					ProxySpheroidBodyTarget target = (ProxySpheroidBodyTarget)(Component)weakComponent;
					if (target.proxy == null)
					{
						target.Assign(source);
						return target;
					}
				}
			}

			// Try to preassign heirarchy
			foreach (WeakComponent weakComponent in targets)
			{
				if (weakComponent.isGood)
				{
					ProxySpheroidBodyTarget target = (ProxySpheroidBodyTarget)(Component)weakComponent;
					// The first pass returns if any live target is free, so every live target
					// reached here has a proxy.
					if (!target.proxy.parent.isVisibleAtAll)
					{
						target.Unassign();
						target.Assign(source);
						return target;
					}
				}
			}
			throw new System.ApplicationException("Failed to find an availble ProxySpheroidBodyTarget!");
		}
		
		public void Unassign(ProxySpheroidBodyTarget target)
		{
			// Nothing to do when the target is already free.
			if (target.proxy == null)
			{
				return;
			}
			target.Unassign();
		}
	}
}
