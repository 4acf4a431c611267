using System.Collections.Generic;
using RestSharp;

namespace CysaRio.Ralrolor.Helpers
{
    public class RestRequestBuilder
    {
        /// <summary>
        /// The single request that every chained call changes; the implicit conversion returns this
        /// same object rather than a copy.
        /// </summary>
        private RestRequest request;
        private RestRequestBuilder()
        {
            request = new RestRequest();
        }

        /// <summary>
        /// Each read of this property creates a new builder with its own request, so two separate
        /// reads never share state.
        /// </summary>
        public static RestRequestBuilder Builder
        {
            get
            {
                return new RestRequestBuilder();
            }
        }

        public RestRequestBuilder Url(string url)
        {
            request.Resource = url;
            return this;
        }

        public RestRequestBuilder Method(Method method)
        {
            request.Method = method;
            return this;
        }

        public RestRequestBuilder Parameters(Dictionary<string, object> parameters)
        {
            if (parameters == null)
            {
                return this;
            }
            foreach (var key in parameters.Keys)
            {
                // Every value is turned into a string with ToString, so a null value in the
                // dictionary throws here, while a null dictionary was skipped above.
                request.AddParameter(key, parameters[key].ToString());
            }
            return this;
        }

        public RestRequestBuilder AddJson(string json)
        {
            // For a RequestBody parameter, RestSharp uses the name as the body's content type.
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            return this;
        }

        public RestRequestBuilder XMLBody(object payload)
        {
            request.AddXmlBody(payload);
            return this;
        }

        public RestRequestBuilder Format(DataFormat format)
        {
            request.RequestFormat = format;
            return this;
        }

        /// <summary>
        /// Later builder calls still change a request that was already converted.
        /// </summary>
        public static implicit operator RestRequest(RestRequestBuilder builder)
        {
            return builder.request;
        }
    }
}
