using MagnuM.Core;

[assembly: Xamarin.Forms.Dependency(typeof(MagnuM.AppConfig))]

namespace MagnuM
{
	/// <summary>
	/// Задает значение для конфигурационных параметров.
	/// </summary>
	public class AppConfig : IAppConfig
	{
		public AppConfig ()
		{
		}

		/// <summary>
		/// Модель устройства по-умолчанию.
		/// </summary>
		public static EAlarmSystemModel _DefaultSystemModel { get; set; }
	    /// <summary>
	    /// Read-only through the interface, but the static setter can change it at any time for
	    /// every instance.
	    /// </summary>
	    public EAlarmSystemModel DefaultSystemModel
	    {
	        get
	        {
	            return _DefaultSystemModel;
	        }
	    }
	}
}
