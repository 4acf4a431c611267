namespace CysaRio.Ralrolor.Provider;

/// <summary>
/// Where the policy system is reached and the login the provider uses for its security token.
/// </summary>
public class DiamondOptions {
	public string BaseUrl { get; set; }

	public string LoginName { get; set; }

	public string Password { get; set; }
}
