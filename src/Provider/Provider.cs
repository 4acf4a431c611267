using Diamond.Common.Objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace CysaRio.Ralrolor.Provider;

/// <summary>
///     Token returned
/// </summary>
public class TrustedSecurityToken {
	/// <summary>
	///     The token itself.
	/// </summary>
	public string Token;

	/// <summary>
	///     The expiration date of the token.
	/// </summary>
	public DateTimeOffset ExpirationDate;

	/// <summary>
	///     The users id of the trusted user or zero
	/// </summary>
	public int UsersId;
}

/// <summary>
/// Request envelope sent to the policy system, pairing credentials or a trusted token with the
/// typed payload in RequestData.
/// </summary>
public class DiamondRequest<T> {
	#region Properties

	/// <summary>
	/// Left out of the JSON when null, so a request authenticated only by token carries no empty
	/// login fields.
	/// </summary>
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string LoginName { get; set; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string Password { get; set; }

	/// <summary>
	/// Unlike the login fields, this is always written, as null when unset.
	/// </summary>
	public string DiamondTrustedSecurityToken { get; set; }

	public T RequestData { get; set; }

	#endregion
}




/// <summary>
///     A simple logger that requires the use of a Message property for the event
/// </summary>
internal class MyLogEvent : IEnumerable<KeyValuePair<string, object>> {
	/// <summary>
	/// Used as the formatter for ILogger.Log, so the logged text is only Message; the extra
	/// properties travel as structured state.
	/// </summary>
	public static Func<MyLogEvent, Exception, string> Formatter { get; } = (l, e) => l.Message;

	public string Message { get; }

	private List<KeyValuePair<string, object>> _properties = [];

	public MyLogEvent(string message) {
		Message = message;
	}

	public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _properties.GetEnumerator();

	/// <summary>
	/// Returns the same instance so calls can be chained; adding the same name twice keeps both
	/// entries.
	/// </summary>
	public MyLogEvent WithProperty(string name, object value) {
		_properties.Add(new KeyValuePair<string, object>(name, value));
		return this;
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}


/// <summary>
/// Custom JSON converter for <see cref="InsDateTime"/> objects.
/// </summary>
public class NewInsDateConverter : CustomCreationConverter<InsDateTime> {

	/// <summary>
	/// Returns the default <see cref="InsDateTime"/> value for deserialization.
	/// </summary>
	/// <param name="objectType">The type of object being created.</param>
	/// <returns>The default <see cref="InsDateTime"/> value.</returns>
	public override InsDateTime Create(Type objectType) {
		// Deserialization starts from the default InsDateTime, which ReadJson then populates from
		// the JSON.
		return default;
	}

	/// <summary>
	/// Populates the created value boxed, so the date read is the one returned; the base converter
	/// populates a copy of the struct and returns the default.
	/// </summary>
	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		if (reader.TokenType == JsonToken.Null) return null;
		object value = Create(objectType);
		serializer.Populate(reader, value);
		return value;
	}



	/// <summary>
	/// Defers writing of the given value to the base converter.
	/// </summary>
	/// <param name="writer">The JSON writer to use for serialization.</param>
	/// <param name="value">The value to write as JSON.</param>
	/// <param name="serializer">The serializer to use.</param>
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		base.WriteJson(writer, value, serializer);
	}
}



/// <summary>
/// Exception thrown when Diamond API returns an error.
/// </summary>
public class DiamondApiException : Exception {
	/// <summary>
	/// Gets the HTTP status code from Diamond (e.g., 400, 500).
	/// </summary>
	public int? StatusCode { get; }

	/// <summary>
	/// Initializes a new instance of the <see cref="DiamondApiException"/> class.
	/// </summary>
	/// <param name="message">Error message.</param>
	public DiamondApiException(string message) : base(message) {
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DiamondApiException"/> class with HTTP status code.
	/// </summary>
	/// <param name="statusCode">HTTP status code.</param>
	/// <param name="message">Error message.</param>
	public DiamondApiException(int statusCode, string message)
		: base($"HTTP {statusCode}: {message}") {
		// Only this constructor sets StatusCode; the message-only constructor leaves it null, and
		// here the message is prefixed, e.g. "HTTP 400: ...".
		StatusCode = statusCode;
	}
}
