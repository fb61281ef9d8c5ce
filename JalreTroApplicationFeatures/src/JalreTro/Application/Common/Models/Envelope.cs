using System.Net;

namespace JalreTro.Application.Common.Models;

/// <summary>
/// Handler result: the payload on success, or the status code, message and field errors that the
/// controller turns into an error response. IsShowContactSupport tells the client whether to offer
/// its contact-support prompt with the message.
/// </summary>
public class Envelope<T>
{
    public T Payload { get; set; }

    public HttpStatusCode HttpStatusCode { get; set; } = HttpStatusCode.OK;

    public bool IsError { get; set; }

    public string? Message { get; set; }

    public string? ErrorMessage { get; set; }

    public Dictionary<string, string> ValidationErrors { get; set; } = new();

    public bool IsShowContactSupport { get; set; }

    /// <summary>
    /// The API version the payload was made for, when the handler names one.
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    /// Whether the client should read the payload by the version it names.
    /// </summary>
    public bool EnableVersioning { get; set; }

    public Envelope() { }

    public Envelope(T payload) => Payload = payload;

    public Envelope(T payload, bool IsShowContactSupport) : this(payload) => this.IsShowContactSupport = IsShowContactSupport;

    public static implicit operator Envelope<T>(T payload) => new(payload);

    /// <summary>
    /// A failed status makes the envelope a bad request carrying the sync response's error text.
    /// </summary>
    public Envelope(T payload, SharedResponseStatus status) : this(payload)
    {
        if (status == SharedResponseStatus.Failed)
        {
            HttpStatusCode = HttpStatusCode.BadRequest;
            IsError = true;
            ErrorMessage = (payload as SyncResponseWelroNia)?.ErrorMessage ?? (payload as SyncResponseWelroNia)?.Message;
        }
    }

    public static Envelope<T> Create(T data, SharedResponseStatus status) => new(data, status);

    public static Envelope<T> Error(string message) => Result.Error(message);

    /// <summary>
    /// What produced the payload: the procedure, the connection and the terminal.
    /// </summary>
    public EnvelopeConstructorInfo ConstructorInfo { get; set; } = new();

    /// <summary>
    /// Sets the status and message; a status of 400 or above marks the envelope as an error.
    /// </summary>
    public Envelope<T> ApiResponse(int statusCode, string message)
    {
        HttpStatusCode = (HttpStatusCode)statusCode;
        Message = message;
        IsError = statusCode >= 400;
        ErrorMessage = IsError ? message : null;
        return this;
    }

    public static Task<Envelope<T>> ResultAsync(T data, string version)
        => Task.FromResult(new Envelope<T> { Payload = data, Version = version });

    public Envelope<T> ExceptionResponse(Exception exception)
        => ApiResponse((int)HttpStatusCode.InternalServerError, exception.Message);

    public static class Result
    {
        public static Envelope<T> Ok() => new() { HttpStatusCode = HttpStatusCode.OK };

        public static Envelope<T> Ok(T payload) => new() { Payload = payload, HttpStatusCode = HttpStatusCode.OK };

        public static Envelope<T> Ok(T payload, string message) => new() { Payload = payload, HttpStatusCode = HttpStatusCode.OK, Message = message };

        public static Envelope<T> BadRequest(string message, bool IsShowContactSupport = true)
            => Failure(HttpStatusCode.BadRequest, message, IsShowContactSupport);

        public static Envelope<T> ServerError(string message, bool IsShowContactSupport = true)
            => Failure(HttpStatusCode.InternalServerError, message, IsShowContactSupport);

        public static Envelope<T> NotFound(string message, bool IsShowContactSupport = true)
            => Failure(HttpStatusCode.NotFound, message, IsShowContactSupport);

        public static Envelope<T> Unauthorized(string message)
            => Failure(HttpStatusCode.Unauthorized, message, false);

        public static Envelope<T> Error(string message)
            => Failure(HttpStatusCode.BadRequest, message, true);

        /// <summary>
        /// Field errors keyed by field or error code. Without a message, the error texts joined
        /// together serve as the message.
        /// </summary>
        public static Envelope<T> AddErrors(Dictionary<string, string> errors, HttpStatusCode status, string? message = null, bool IsShowContactSupport = true)
        {
            var envelope = Failure(status, message ?? string.Join(" ", errors.Values), IsShowContactSupport);
            envelope.ValidationErrors = errors;
            return envelope;
        }

        private static Envelope<T> Failure(HttpStatusCode status, string message, bool isShowContactSupport)
            => new() { HttpStatusCode = status, IsError = true, ErrorMessage = message, IsShowContactSupport = isShowContactSupport };
    }
}
