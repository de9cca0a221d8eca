using System;
using Omron.Alranor.Modules.Tracing;

namespace Omron.Alranor.Modules.AutoIP
{
	/// <summary>
	/// AutoIPの拡張機能を格納したトレースソースクラスです。
	/// 基礎機能は<see cref="Omron.Alranor.Modules.Tracing.CustomTraceSource"/>クラスにて実装しています。
	/// 本クラスではコンフィグファイルの読み込みを行っています。
	/// </summary>
	/// <remarks>AutoIPのトレースソースクラスにて基本的にはチューニングは不要です。
	/// レイヤーや機能が増減した場合は他のコードの変更も伴うので、修正は慎重に実施してください。</remarks>
	public class AutoIpTrace : CustomTraceSource
	{
		/// <summary>
		/// トレースソースクラスのコンストラクタです。
		/// </summary>
		/// <param name="name">クラス名</param>
		/// <remarks>コンストラクタは必要数分用意してください。用意したコンストラクタを切り替えてトレースの切替を行います。</remarks>
		public AutoIpTrace(string name, bool isEventLog)
			: base (name, isEventLog)
		{
			//トレースＯＦＦ対応
			string configDir = System.Environment.GetEnvironmentVariable("HKLM_Software_Omron", System.EnvironmentVariableTarget.Machine) + "Tracing\\AutoIp";

			//コンフィグ読込
			LoadConfig(configDir);
		}

	}
}
