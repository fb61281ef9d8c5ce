/*
 * Defines the request for reading a user's app login logs: the user ID, an optional app type and
 * paging inherited from FilterableQuery. It also defines the response wrapping a paged list and a
 * validator requiring the user ID.
 */
using FluentValidation;
using MediatR;
using JalreTro.AppResources;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.Identity.Users.Queries;

public class GetUserAppLoginLogsQuery : FilterableQuery, IRequest<Envelope<GetUserAppLoginLogsResponse>>
{
    public string UserID { get; set; }
    /// <summary>
    /// Optional; when blank or "all" in any casing, the handler applies no app-type filter.
    /// </summary>
    public string AppType { get; set; }
}

public class GetUserAppLoginLogsResponse
{
    public PagedList<SysAppLoginLog> AppLoginLogs { get; set; }
}

public class GetUserAppLoginLogsQueryValidator : AbstractValidator<GetUserAppLoginLogsQuery>
{
    public GetUserAppLoginLogsQueryValidator()
    {
        // Cascade Stop ends this rule chain at the first failure, so only one message is reported.
        RuleFor(v => v.UserID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage(m => string.Format(Resource.ValidationError_UserIdIsRequired));
    }
}
