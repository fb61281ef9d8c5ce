/*
 * Carries the setup options for one configuration and company as a MediatR request that returns an
 * enveloped common response. The options are stock take and cycle count hold/process switches,
 * user-defined group codes, and daily closing times, each closing time with its own enable flag.
 * The property initializers supply the defaults whenever a caller leaves a field unset.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    /// <summary>
    /// Has no logic of its own. Every value here reaches the handler as given, or as its default if
    /// unset.
    /// </summary>
    public class CreateSysSetupCommand : IRequest<Envelope<CommonResponse>>
    {
        public string GalsaRoConfigurationID { get; set; }
        public string CompanyID { get; set; }
        /// <summary>
        /// Posting as hold starts enabled, while every stock take process switch below starts
        /// disabled.
        /// </summary>
        public bool IsStockTakePostAsHold { get; set; } = true;
        public bool IsStockTakeProcessAsHold { get; set; } = false;
        public bool IsEnableStockTakeProcess { get; set; } = false;
        public bool IsStockTakeProcessMultiUOMOnly { get; set; } = false;
        public bool IsCombineMultiStockBarcode { get; set; } = false;
        public bool IsEnforceGReceiveRToGReceiveN { get; set; } = false;
        /// <summary>
        /// Group codes default to "UDG2" for stock take and "UDG1" for supplier purchase requests.
        /// </summary>
        public string StockTakeUDGroup { get; set; } = "UDG2";
        public string SupPOReqUDGroup { get; set; } = "UDG1";
        /// <summary>
        /// Closing times are kept as plain text such as "11:00 AM". Nothing in this type parses or
        /// checks them.
        /// </summary>
        public string StockTakeUDGClosingTime { get; set; } = "11:00 AM";
        public string SupPOReqUDGClosingTime { get; set; } = "11:00 AM";
        public bool IsEnableStockTakeUDGClosingTime { get; set; } = true;
        public bool IsEnableSupPOReqUDGClosingTime { get; set; } = true;
        public string StockTransferClosingTime { get; set; } = "11:00 AM";
        public bool IsEnableStockTransferClosingTime { get; set; } = true;
        public string StockTransitClosingTime { get; set; } = "11:00 AM";
        public bool IsEnableStockTransitClosingTime { get; set; } = true;
        public string StockAdjustmentClosingTime { get; set; } = "11:00 AM";
        public bool IsEnableStockAdjustmentClosingTime { get; set; } = true;

        /// <summary>
        /// These are the cycle count counterparts of the stock take process switches above, with
        /// the same false defaults.
        /// </summary>
        public bool IsStockTakeCycleProcessAsHold { get; set; } = false;
        public bool IsEnableStockTakeCycleProcess { get; set; } = false;
        public bool IsStockTakeCycleProcessMultiUOMOnly { get; set; } = false;
    }
}
