/*
 * Holds a named int or bool value. ParamType records which constructor was used, and the value
 * field for the other type keeps its default, 0 or false.
 */
using System;

namespace cyteria.bellevo.framework
{
	public class AnimationParameter
	{
		private Type _paramType;
		private string _name;
		private int _intValue;
		private bool _boolValue;

		public AnimationParameter(string name, int value)
		{
			_name = name;
			_intValue = value;
			_paramType = typeof(int);
		}

		public AnimationParameter(string name, bool value)
		{
			_name = name;
			_boolValue = value;
			_paramType = typeof(bool);
		}

		public Type ParamType { get { return _paramType; } }
		public string Name { get { return _name; } }
		public int IntValue { get { return _intValue; } }
		public bool BoolValue { get { return _boolValue; } }
	}
}
