/*
 * Wraps a Unity Animator so that every state-changing call first runs PrepareToChangeState. That
 * step enables the animator, resets the per-change counters and sends
 * ActivityManager.SpeedupSignal, so the app runs at full speed while the animation plays. Getters
 * pass straight through to the animator. SaveParams takes a snapshot of the int, float and bool
 * parameters, and RestoreParams writes it back and empties it, so a restore needs an earlier save.
 */
namespace cyteria.bellevo.framework
{
	using UnityEngine;
	using System.Collections.Generic;
	using Game;

	[RequireComponent(typeof(Animator))]
	public class AnimationHandler : MonoBehaviour
	{
		[SerializeField]
		private Animator _animator;

		const float NORMALIZED_TIME_LIMIT = 1.2f;
		const int FRAMES_TO_SKIP = 1;

		float _normalizedTime = 0f;
		int _skippedFrames = 0;
		protected int SkippedFrames { get { return _skippedFrames; } }
		float _extraTime = 0f;

		List<AnimParam> _parms = new List<AnimParam>();

		#region AnimatorPropertyMembers
		public Animator Animation { get { return _animator; } }

		/// <summary>
		/// Hides MonoBehaviour.enabled. Only calls made through this type also toggle the Animator;
		/// a base-typed reference skips it.
		/// </summary>
		new public bool enabled
		{
			get { return base.enabled; }
			set { 
				PrepareToChangeState();
				_animator.enabled = value;
				base.enabled = value;
			}
		}

		public float speed
		{
			get { return _animator.speed; }
			set {
				PrepareToChangeState();
				_animator.speed = value;
			}
		}
		#endregion

		#region AnimatorPublicMethods
		public void SetBool(string name, bool value)
		{
			PrepareToChangeState();
			_animator.SetBool(name, value);
		}

		public void SetBool(int id, bool value)
		{
			PrepareToChangeState();
			_animator.SetBool(id, value);
		}

		public void SetInteger(int id, int value)
		{
			PrepareToChangeState();
			_animator.SetInteger(id, value);
		}

		public void SetInteger(string name, int value)
		{
			PrepareToChangeState();
			_animator.SetInteger(name, value);
		}

		public void SetTrigger(int id)
		{
			PrepareToChangeState();
			_animator.SetTrigger(id);
		}

		public void SetTrigger(string name)
		{
			PrepareToChangeState();
			_animator.SetTrigger(name);
		}

		public bool GetBool(int id)
		{
			return _animator.GetBool(id);
		}

		public bool GetBool(string name)
		{
			return _animator.GetBool(name);
		}

		public int GetInteger(int id)
		{
			return _animator.GetInteger(id);
		}

		public int GetInteger(string name)
		{
			return _animator.GetInteger(name);
		}

		#region Play
		public void Play(int stateNameHash)
		{
			PrepareToChangeState();
			_animator.Play(stateNameHash);
		}

		public void Play(string stateName)
		{
			PrepareToChangeState();
			_animator.Play(stateName);
		}

		public void Play(int stateNameHash, int layer)
		{
			PrepareToChangeState();
			_animator.Play(stateNameHash, layer);
		}

		public void Play(string stateName, int layer)
		{
			PrepareToChangeState();
			_animator.Play(stateName, layer);
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			PrepareToChangeState();
			_animator.Play(stateNameHash, layer, normalizedTime);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			PrepareToChangeState();
			_animator.Play(stateName, layer, normalizedTime);
		}
		#endregion

		/// <summary>
		/// Advances the animator by deltaTime at once through Animator.Update, after forcing it
		/// enabled.
		/// </summary>
		public void Jump(float deltaTime)
		{
			PrepareToChangeState();
			_animator.Update(deltaTime);
		}

		/// <summary>
		/// Clears a trigger without the prepare step, so it neither enables the animator nor sends
		/// a speed-up.
		/// </summary>
		public void ResetTrigger(int id)
		{
			_animator.ResetTrigger(id);
		}
		#endregion

		#region AnimatorVariablesHandling
		private class AnimParam
		{
			public AnimatorControllerParameterType type;
			public string paramName;
			private object data;

			/// <summary>
			/// Reads the current value at construction; triggers and other types leave the data
			/// null.
			/// </summary>
			public AnimParam(Animator anim, AnimatorControllerParameter param)
			{
				type = param.type;
				paramName = param.name;

				switch (type)
				{
					case AnimatorControllerParameterType.Int:
						data = anim.GetInteger(paramName);
						break;

					case AnimatorControllerParameterType.Float:
						data = anim.GetFloat(paramName);
						break;

					case AnimatorControllerParameterType.Bool:
						data = anim.GetBool(paramName);
						break;

					default:
						break;
				}
			}

			public object getData()
			{
				return data;
			}

		}

		/// <summary>
		/// Replaces any earlier snapshot.
		/// </summary>
		public void SaveParams()
		{
			_parms.Clear();

			for (int i = 0; i < _animator.parameters.Length; ++i)
			{
				_parms.Add(new AnimParam(_animator, _animator.parameters[i]));
			}
		}
		/// <summary>
		/// The casts match because each entry's type was recorded at save time. The list is cleared
		/// afterwards, so a second restore does nothing.
		/// </summary>
		public void RestoreParams()
		{
			foreach (AnimParam cur in _parms)
			{
				switch (cur.type)
				{
					case AnimatorControllerParameterType.Int:
						_animator.SetInteger(cur.paramName, (int)cur.getData());
						break;

					case AnimatorControllerParameterType.Float:
						_animator.SetFloat(cur.paramName, (float)cur.getData());
						break;

					case AnimatorControllerParameterType.Bool:
						_animator.SetBool(cur.paramName, (bool)cur.getData());
						break;

					default:
						break;
				}
			}

			_parms.Clear();
		}
		#endregion

		/// <summary>
		/// Carries over the unfinished part of the running state. For example, with the animator
		/// enabled and _normalizedTime at 0.4, _extraTime grows by 0.6; with the animator disabled,
		/// it is reset to 0.
		/// </summary>
		private void PrepareToChangeState()
		{
			if (_animator.enabled && _normalizedTime < 1f)
			{
				_extraTime += 1f - _normalizedTime;
			}
			else
			{
				_extraTime = 0f;
			}

			_normalizedTime = 0f;
			_skippedFrames = 0;
			_animator.enabled = true;

			ActivityManager.SpeedupSignal.Send();
		}
	}
}
