/*
 * Exception carrying only a message, which BpExceptionHandler answers with 403.
 */
namespace JalreTro.WebAPI.Exceptions;

public class ForbiddenAccessException(string message) : Exception(message);
