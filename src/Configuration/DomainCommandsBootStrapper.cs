/*
 * Registers the MediatR request handlers for the delivery domain commands; each returns bool and
 * lives for one container scope. When a command is sent, MediatR resolves IRequestHandler for that
 * command and result type from the container, so a command with no line here fails at send time.
 * Several handler classes implement the interface for more than one command and appear once per
 * command.
 */
using valdaRia.Delivery.Domain.CommandHandlers;
using valdaRia.Delivery.Domain.CommandHandlers.Emails;
using valdaRia.Delivery.Domain.Commands.DocOne;
using valdaRia.Delivery.Domain.Commands.EbXmls;
using valdaRia.Delivery.Domain.Commands.EDocs;
using valdaRia.Delivery.Domain.Commands.Emails;
using valdaRia.Delivery.Domain.Commands.ExternalSftp;
using valdaRia.Delivery.Domain.Commands.Prints;
using valdaRia.Delivery.Domain.Commands.Sms;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using valdaRia.Delivery.Domain.Commands.Delivery;
using valdaRia.Core.Domain.Commands;
using valdaRia.Core.Domain.CommandHandlers;

namespace valdaRia.Delivery.Application.Configuration;

public static class DomainCommandsBootStrapper
{
    public static IServiceCollection AddDeliveryDomainCommandsServices(this IServiceCollection services)
    {
        // Each of these four registrations is a separate service. Within one scope, each command
        // type gets its own DocOneCommandHandler instance, which is reused for repeats of that
        // command.
        services.AddScoped<IRequestHandler<DocOneAccessLogDownloadCommand, bool>, DocOneCommandHandler>();
        services.AddScoped<IRequestHandler<DocOneAccessLogGetFileInfoListCommand, bool>, DocOneCommandHandler>();
        services.AddScoped<IRequestHandler<DocOneAccessLogGetPdfFileCommand, bool>, DocOneCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskDocOneCommand, bool>, DocOneCommandHandler>();
        // EbXmlCommandHandler takes the three RD transfer commands and the ebXML upload.
        services.AddScoped<IRequestHandler<ProcessTaskTransferRdCommand, bool>, EbXmlCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskTransferRdScheduleCommand, bool>, EbXmlCommandHandler>();
        services.AddScoped<IRequestHandler<UploadEbXmlCommand, bool>, EbXmlCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskTransferRdCustomCommand, bool>, EbXmlCommandHandler>();
        // EDocCommandHandler takes task creation, adding a detail, and updating detail status and
        // quantity.
        services.AddScoped<IRequestHandler<AddEDocTaskDetailCommand, bool>, EDocCommandHandler>();
        services.AddScoped<IRequestHandler<CreateEDocTaskCommand, bool>, EDocCommandHandler>();
        services.AddScoped<IRequestHandler<UpdateEDocTaskDetailStatusCommand, bool>, EDocCommandHandler>();
        services.AddScoped<IRequestHandler<UpdateEDocTaskQtyCommand, bool>, EDocCommandHandler>();
        // EmailDeliveryCommandHandler also takes the retry command registered further down, three
        // commands in all.
        services.AddScoped<IRequestHandler<ProcessTaskEmailDeliveryCommand, bool>, EmailDeliveryCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskScheduleEmailDeliveryCommand, bool>, EmailDeliveryCommandHandler>();
        services.AddScoped<IRequestHandler<UploadExternalSftpCommand, bool>, ExternalSftpCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskPrintDeliveryCommand, bool>, PrintDeliveryCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskSmsDeliveryCommand, bool>, SmsDeliveryCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskScheduleSmsDeliveryCommand, bool>, SmsDeliveryCommandHandler>();
        // The resend request goes to its own ReDeliveryCommandHandler, separate from the
        // per-channel handlers above.
        services.AddScoped<IRequestHandler<ProcessDeliveryResendRequestCommand, bool>, ReDeliveryCommandHandler>();
        services.AddScoped<IRequestHandler<SendAllEmailCommand, bool>, SendAllEmailHandler>();
        services.AddScoped<IRequestHandler<SendAllSmsCommand, bool>, SendAllSmsCommandHandler>();
        services.AddScoped<IRequestHandler<UpdateResendEmailStatusCommand, bool>, UpdateResendEmailStatusHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskRetryEmailDeliveryCommamd, bool>, EmailDeliveryCommandHandler>();
        services.AddScoped<IRequestHandler<AddEmailDeliveryReportCommand, bool>, AddEmailDeliveryReportCommandHandler>();
        services.AddScoped<IRequestHandler<UpdateSmsDeliveryReportCommand, bool>, UpdateSmsDeliveryReportCommandHandler>();
        // If a command type were registered twice, the container would give MediatR the last
        // registration. A new line for an existing command would therefore replace the handler
        // above without any error.
        services.AddScoped<IRequestHandler<FixMissingDocOneFileCommand, bool>, FixMissingDocOneFileCommandHandler>();
        
        return services;
    }
}
