using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Commands.CreateCreditNote;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Commands.UpdateCreditNote;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Queries.GetCreditNoteForEdit;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Queries.GetCreditNotes;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers.v1_0.GalsaRo.Web.Customer
{

    /// <summary>
    /// Unlike the other web controllers, this route adds a customer segment, and [controller] still
    /// resolves to CreditNote, giving api/v1.0/web/customer/CreditNote. Attribute routing ignores
    /// the namespace, so moving the class does not change the URL.
    /// </summary>
    [Route("api/v1.0/web/customer/[controller]")]
    [BpAPIAuthorize]
    public class CreditNoteController : ApiController
    {
        #region GetCreditNotes
        /// <summary>
        /// API endpoint for getting credit notes.
        /// Handles HTTP POST requests and forwards the query to its handler.
        /// </summary>
        /// <param name="request">The query containing the filtering parameters</param>
        /// <returns>ActionResult containing the credit notes</returns>
        [HttpPost("GetCreditNotes")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetCreditNotesResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        public async Task<IActionResult> GetCreditNotes(GetCreditNotesQuery request)
        {
            // Failures reach the client only through the envelope passed to TryGetResult.
            // Exceptions from Send are not caught in any action of this controller.
            Envelope<GetCreditNotesResponse> response = await Sender.Send(request);
            return TryGetResult<GetCreditNotesResponse>(response);
        }
        #endregion GetCreditNotes


        #region CreateCreditNote
        /// <summary>
        /// API endpoint for creating a credit note.
        /// Handles HTTP POST requests and forwards the command to its handler.
        /// </summary>
        /// <param name="request">The command containing the credit note data</param>
        /// <returns>ActionResult containing the creation result</returns>
        [HttpPost("CreateCreditNote")]
        [ProducesResponseType(typeof(ApiSuccessResponse<CreateCreditNoteResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        public async Task<IActionResult> CreateCreditNote(CreateCreditNoteCommand request)
        {
            // This action makes no duplicate check, so posting the same body twice sends two
            // create commands to the handler.
            Envelope<CreateCreditNoteResponse> response = await Sender.Send(request);
            return TryGetResult<CreateCreditNoteResponse>(response);
        }
        #endregion CreateCreditNote


        #region UpdateCreditNote
        /// <summary>
        /// API endpoint for updating a credit note.
        /// Handles HTTP POST requests and forwards the command to its handler.
        /// </summary>
        /// <param name="request">The command containing the updated credit note data</param>
        /// <returns>ActionResult containing the update result</returns>
        [HttpPost("UpdateCreditNote")]
        [ProducesResponseType(typeof(ApiSuccessResponse<UpdateCreditNoteResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        public async Task<IActionResult> UpdateCreditNote(UpdateCreditNoteCommand request)
        {
            // The command is forwarded as received. This action does not compare it with the note
            // returned by GetCreditNoteForEdit.
            Envelope<UpdateCreditNoteResponse> response = await Sender.Send(request);
            return TryGetResult<UpdateCreditNoteResponse>(response);
        }
        #endregion UpdateCreditNote


        #region GetCreditNoteForEdit
        /// <summary>
        /// API endpoint for getting a credit note for editing.
        /// Handles HTTP POST requests and forwards the query to its handler.
        /// </summary>
        /// <param name="request">The query identifying the credit note</param>
        /// <returns>ActionResult containing the credit note data</returns>
        [HttpPost("GetCreditNoteForEdit")]
        [ProducesResponseType(typeof(ApiSuccessResponse<GetCreditNoteForEditResponse>), 200)]
        [ProducesResponseType(typeof(ApiErrorResponse), 500)]
        public async Task<IActionResult> GetCreditNoteForEdit(GetCreditNoteForEditQuery request) 
        {
            Envelope<GetCreditNoteForEditResponse> response = await Sender.Send(request);
            return TryGetResult<GetCreditNoteForEditResponse>(response);
        }
        #endregion GetCreditNoteForEdit
    }

}
