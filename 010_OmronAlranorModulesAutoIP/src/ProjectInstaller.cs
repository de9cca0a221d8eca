/*
 * Registers the service for installation. RunInstaller(true) lets the install tooling find this
 * class, and its two installers set the service to run as LocalSystem and start automatically,
 * under a fixed service name, display name and description.
 */
using System.Configuration.Install;
using Omron.Alranor.Modules.AutoIP;

namespace Omron.Alranor.Modules.AutoIP
{
	[System.ComponentModel.RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		private System.ComponentModel.IContainer components = null;
		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;
		private System.ServiceProcess.ServiceInstaller serviceInstaller;

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
			//
			// serviceProcessInstaller
			// 
			serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			serviceProcessInstaller.Password = null;
			serviceProcessInstaller.Username = null;
			// 
			// serviceInstaller
			//
			this.serviceInstaller.Description = "This service manages Ethernet direct connections to Omron device";
			this.serviceInstaller.DisplayName = "OMRON Ethernet Direct Connection Manager";
			this.serviceInstaller.ServiceName = "OMRON_EDC_Manager";
			this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			// 
			// ProjectInstaller
			//
			Installers.AddRange(new System.Configuration.Install.Installer[] {
			this.serviceProcessInstaller,
			this.serviceInstaller});
		}

		#endregion

		public ProjectInstaller()
		{
			InitializeComponent();
		}
	}
}
