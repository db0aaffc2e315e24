namespace online.client.bootstrap
{
	/// <summary>
	/// Successfully call to server
	/// </summary>
	public delegate void OnServiceRequestSuccessIgnoringResponse();

	/// <summary>
	/// Successful call to server with the typed response
	/// </summary>
	public delegate void OnServiceRequestSuccess<TResp>(TResp response);

	/// <summary>
	/// OnServiceRequest failure
	/// </summary>
	public delegate bool OnServiceRequestFailure(IRequestInfo failedRequest, int reason, string description = null);

    /// <summary>
    /// Non-generic version for service request
    /// </summary>
    public interface IServiceRequest
    {
        // Successful callback
        IServiceRequest WithSuccessHandler(OnServiceRequestSuccessIgnoringResponse successHandler);

		// Failure callback
		IServiceRequest WithFailureHandler(OnServiceRequestFailure failureHandler);

		/// <summary>
		/// Handlers are attached first through the With methods, which return the request so they
		/// can be chained before this call.
		/// </summary>
		void Execute();
    }

    /// <summary>
    /// Generic service request interface
    /// </summary>
    public interface IServiceRequest<TResp> : IServiceRequest
    {
        // Successful callback
        IServiceRequest<TResp> WithSuccessHandler(OnServiceRequestSuccess<TResp> successHandler);
    }
}
