/*
 * Handles a MediatR command that tries to open a named database with the DatabaseServerLogin
 * fields, and adds a FluentValidation validator for those fields. On success it reads the server's
 * @@SERVERNAME and the opened database's name and returns the Base64 form of the connection string
 * that worked. On failure it still returns an Ok envelope, with IsSuccess false and the driver's
 * message, so callers must read IsSuccess rather than the envelope status.
 */
using FluentValidation;
using MediatR;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.TestConnection
{
    /// <summary>
    /// Opens the given database and, when that works, hands back what a company's ERP connection
    /// stores: the Base64-encoded connection string, the server's full name and the database name.
    /// </summary>
    public class TestConnectionCommand : DatabaseServerLogin, IRequest<Envelope<TestConnectionResponse>>
    {
        public string DatabaseName { get; set; }

        public class TestConnectionCommandHandler : IRequestHandler<TestConnectionCommand, Envelope<TestConnectionResponse>>
        {
            public async Task<Envelope<TestConnectionResponse>> Handle(TestConnectionCommand request, CancellationToken cancellationToken)
            {
                // Built once and used both to connect and, after a success, to fill GalsaroConStr,
                // so the stored string is exactly the one that opened.
                var connectionString = request.ToConnectionString(request.DatabaseName);
                var response = new TestConnectionResponse();

                try
                {
                    using var connection = new SqlConnection(connectionString);
                    await connection.OpenAsync(cancellationToken);
                    using var command = new SqlCommand("SELECT @@SERVERNAME", connection);
                    response.DBServerFullName = (await command.ExecuteScalarAsync(cancellationToken))?.ToString();
                    // connection.Database is the database the open connection is actually on, as
                    // the server reports it, rather than the requested text.
                    response.DatabaseName = connection.Database;
                }
                catch (Exception ex)
                {
                    response.IsSuccess = false;
                    response.Message = $"{Resource.Snackbar_ConnectionFailed} {ex.Message}";
                    return Envelope<TestConnectionResponse>.Result.Ok(response);
                }

                response.IsSuccess = true;
                response.Message = Resource.Snackbar_ConnectionSuccessful;
                // Reached only after the try block finishes, so GalsaroConStr stays null whenever
                // the connection failed.
                response.GalsaroConStr = EncryptionService.EncodeToBase64(connectionString);
                return Envelope<TestConnectionResponse>.Result.Ok(response);
            }
        }
    }

    public class TestConnectionResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string? GalsaroConStr { get; set; }
        public string? DBServerFullName { get; set; }
        public string? DatabaseName { get; set; }
    }

    public class TestConnectionCommandValidator : AbstractValidator<TestConnectionCommand>
    {
        public TestConnectionCommandValidator()
        {
            RuleFor(v => v.Server)
                .NotEmpty().WithMessage(Resource.Company_ValidationError_ServerRequired);
            // Username and Password are required only when IsIntegratedSecurity is false; Server
            // and DatabaseName are always required.
            RuleFor(v => v.Username)
                .NotEmpty().When(v => !v.IsIntegratedSecurity).WithMessage(Resource.Company_ValidationError_UsernameRequiredIntegratedSecurity);
            RuleFor(v => v.Password)
                .NotEmpty().When(v => !v.IsIntegratedSecurity).WithMessage(Resource.Company_ValidationError_PasswordRequiredIntegratedSecurity);
            RuleFor(v => v.DatabaseName)
                .NotEmpty().WithMessage(Resource.Company_ValidationError_DatabaseNameRequired);
        }
    }
}
