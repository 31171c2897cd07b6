/*
 * Holds a page condition as a code, a function number, a symbol name and a value, and the nested
 * formatter writes these four into a string key/value dictionary through IniFileDataHelper and
 * reads them back.
 */
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public class Condition
	{
		public class ConditionFormatter
		{
			public static void Serialize(object source, Dictionary<string, string> keyValues)
			{
				var condition = source as Condition;
				if (condition == null)
					return;

				// Dictionary.Add throws if a key is already present, so the target dictionary must
				// not yet hold these keys.
				keyValues.Add("PageDisabled", IniFileDataHelper.GetString(condition.Code));
				keyValues.Add("ConditinalFunction", IniFileDataHelper.GetString(condition.Function));

				// Symbol is written only when it is not a default value; on read its absence
				// yields string.Empty.
				if (!IniFileDataHelper.IsDefaultValue(condition.Symbol))
					keyValues.Add("ConditionalSymbol", IniFileDataHelper.GetString(condition.Symbol));

				keyValues.Add("ConditionalValue", IniFileDataHelper.GetString(condition.Value));
			}

			public static void Deserialize(Dictionary<string, string> keyValues, object target)
			{
				var condition = target as Condition;
				// A null target or a target of another type is ignored.
				if (condition == null)
					return;

				// Each missing key falls back to the default given here.
				condition.Code = IniFileDataHelper.GetValue(keyValues, "PageDisabled", default(ConditionCode));
				condition.Function = IniFileDataHelper.GetValue(keyValues, "ConditinalFunction", 0);
				condition.Symbol = IniFileDataHelper.GetValue(keyValues, "ConditionalSymbol", string.Empty);
				condition.Value = IniFileDataHelper.GetValue(keyValues, "ConditionalValue", 0);
			}
		}

		private ConditionCode _code;
		/// <summary>
		/// Starts empty, not null.
		/// </summary>
		private string _symbol = string.Empty;


		public Condition()
		{
		}

		// for copy ctor
		public Condition(Condition sourceCondition)
		{
			Code = sourceCondition.Code;
			Function = sourceCondition.Function;
			Symbol = sourceCondition.Symbol;
			Value = sourceCondition.Value;
		}

		public ConditionCode Code
		{
			get { return _code; }
			set { _code = value; }
		}

		public int Function { get; set; }

		public string Symbol
		{
			get { return _symbol; }
			set { _symbol = value; }
		}

		public int Value { get; set; }
	}
}
