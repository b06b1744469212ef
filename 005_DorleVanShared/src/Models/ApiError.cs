using System.Linq;
using Newtonsoft.Json;

namespace DorleVan.Shared.Models;

public class ApiError
{
	[JsonProperty(PropertyName = "errors")]
	public string[]? Errors { get; set; }

	/// <summary>
	/// Join errors with new Line for printing purposes
	/// </summary>
	public string? ErrorMessage => Errors?.Aggregate(string.Empty, (string current, string next) => current + "\n" + next);

	public static ApiError? FromJson(string json)
	{
		return JsonConvert.DeserializeObject<ApiError>(json, Models.Converter.Settings);
	}
}
