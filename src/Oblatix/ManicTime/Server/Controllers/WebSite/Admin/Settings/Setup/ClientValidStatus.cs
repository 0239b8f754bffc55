/*
 * How a client's validation came out. The StringEnumConverter writes each value as its name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ClientValidStatus
	{
		Ok,
		Invalid,
		UserTakenOnIos
	}
}
