// Stands in for the technicians' REST server: the routes of the app's Services/API/Endpoints.cs
// under /api/, the guide files under /manuais/ and the /SavePlayerId form post, with the query
// names, bodies and replies that the app's services use.
using System.Text.Json;

namespace JalveNix.Tecnicos.Server
{
    public static class Routes
    {
        public static void Map(WebApplication app, ServerStore store)
        {
            app.Use(async (ctx, next) =>
            {
                await Record(ctx, store);
                await next();
            });

            var t = app.MapGroup("/api/Technician");
            IResult Json(object value) => Results.Json(value);
            string Q(HttpContext ctx, string name) => ctx.Request.Query[name].ToString();

            // Usuario
            t.MapPost("/GetLoginByTechnical", (LoginBody b) => Json(store.Login(b)));
            t.MapPost("/ForgotPassword", (LoginBody b) => Json(store.ForgotPassword(b)));
            t.MapPost("/UpdatePassword", (ChangePasswordBody b) => Json(store.UpdatePassword(b)));
            t.MapPost("/UpdateUserInformation", (JsonElement b) => Json(store.UpdateUserInformation(b)));
            app.MapPost("/SavePlayerId", async (HttpContext ctx) =>
            {
                var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
                return Json(store.SavePlayerId(form?["userToken"].ToString(), form?["playerId"].ToString()));
            });

            // Danfe / Peca and Comunicacao
            t.MapGet("/Listparts", (HttpContext c) => Json(store.ListParts(Q(c, "userId"), Q(c, "excluedDanfeAndPV"), Q(c, "danfePV"))));
            t.MapGet("/CheckPartDanfeSend", (HttpContext c) => Json(store.CheckPartDanfeSend(Q(c, "danfeNumber"), Q(c, "pv"))));
            t.MapPost("/SavePartDanfe", (JsonElement b) => Json(store.SavePartDanfe(b)));
            t.MapPost("/CheckAttachmentPartOrder", (CheckAttachmentBody b) => Json(store.CheckAttachmentsDanfe(b)));
            t.MapPost("/CheckAttachmentsDanfe", (CheckAttachmentBody b) => Json(store.CheckAttachmentsDanfe(b)));
            t.MapPost("/SaveAttachmentPartDanfe", async (HttpContext c) =>
            {
                var (form, bytes, name) = await Upload(c);
                return Json(store.SaveAttachmentPartDanfe(form?["DanfeNumber"].ToString(), form?["PV"].ToString(), name, bytes));
            });
            t.MapPost("/SendEmailPartDanfe", (SendEmailBody b) => Json(store.SendEmailPartDanfe(b)));
            t.MapGet("/ListPartStatus", (HttpContext c) => Json(store.ListPartStatus(Q(c, "listIds"))));

            // OS / Agendamento
            t.MapGet("/ListOS", (HttpContext c) => Json(store.ListOS(Q(c, "userId"), Q(c, "excluedSchedulingIds"), Q(c, "id"))));
            t.MapGet("/ListOSParts", (HttpContext c) => Json(store.ListOSParts(Q(c, "schedulingId"), Q(c, "ignorePoint"))));
            t.MapPost("/ConfirmScheduling", (SchedulingBody b) => Json(store.ConfirmScheduling(b)));
            t.MapPost("/RollbackScheduling", (RollbackBody b) => Json(store.RollbackScheduling(b)));

            // OS / Comunicacao
            t.MapGet("/CheckAttendantSend", (HttpContext c) => Json(store.CheckAttendantSend(Q(c, "scheduleId"))));
            t.MapPost("/SaveAttendant", (JsonElement b) => Json(store.SaveAttendant(b)));
            t.MapPost("/CheckAttachmentAttendant", (CheckAttachmentBody b) => Json(store.CheckAttachmentsAttendant(b)));
            t.MapPost("/CheckAttachmentsAttendant", (CheckAttachmentBody b) => Json(store.CheckAttachmentsAttendant(b)));
            t.MapPost("/SaveAttachmentAttendant", async (HttpContext c) =>
            {
                var (form, bytes, name) = await Upload(c);
                return Json(store.SaveAttachmentAttendant(form?["AttendantID"].ToString(), name, bytes));
            });
            t.MapPost("/SendEmailAttendant", (SendEmailBody b) => Json(store.SendEmailAttendant(b)));
            t.MapGet("/ListOSPendent", (HttpContext c) => Json(store.ListOSPendent(Q(c, "userId"))));
            t.MapGet("/ListHistoricAttendant", (HttpContext c) => Json(store.ListHistoricAttendant(Q(c, "userId"), Q(c, "osID"))));
            t.MapGet("/ListStatus", (HttpContext c) => Json(store.ListStatus(Q(c, "listIds"))));

            // API / Mensagem, Notificacoes
            t.MapPost("/SaveAPITest", (JsonElement b) => Json(store.SaveApiMessage(b)));
            t.MapGet("/ListNotification", (HttpContext c) => Json(store.ListNotification(Q(c, "userId"))));
            t.MapPost("/UpdateNotification", (NotificationBody b) => Json(store.UpdateNotification(b)));

            // Tutorial (guides) and the guide files
            t.MapGet("/ListEquipmentGuide", () => Json(store.ListEquipmentGuide()));
            t.MapGet("/GetEquipmentGuides", (HttpContext c) => Json(store.GetEquipmentGuides(Q(c, "codigoTotvs"))));
            t.MapGet("/ListManual", () => Json(store.ListManual()));
            app.MapGet("/manuais/{fileName}", (string fileName) =>
                store.GuideFile(fileName) is byte[] pdf ? Results.File(pdf, "application/pdf", fileName) : Results.NotFound());

            // RAT catalogue
            t.MapGet("/GetLastVersionRat", () => Json(store.LastVersion()));
            t.MapGet("/ListEquipmentModels", () => Json(store.EquipmentModels()));
            t.MapGet("/ListPartCategories", () => Json(store.PartCategories()));
            t.MapGet("/PartsPagedForRat", () => Json(store.PartPages()));
            t.MapGet("/ListPartsForRat", (HttpContext c) => Json(store.PartsPage(Q(c, "paged"))));
            t.MapGet("/EquipmentPartPagedForSetup", () => Json(store.SetupPages()));
            t.MapGet("/ListSetupEquipmentPart", (HttpContext c) => Json(store.SetupPage(Q(c, "paged"))));
        }

        /// <summary>
        /// The multipart post of RestHelperCore.Upload: part "File" plus text fields; the stored
        /// name is the FileName field, else the file part's own name.
        /// </summary>
        private static async Task<(IFormCollection, byte[], string)> Upload(HttpContext ctx)
        {
            if (!ctx.Request.HasFormContentType)
            {
                return (null, null, null);
            }
            var form = await ctx.Request.ReadFormAsync();
            var file = form.Files["File"];
            byte[] bytes = null;
            if (file != null)
            {
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                bytes = ms.ToArray();
            }
            var name = form["FileName"].ToString();
            return (form, bytes, string.IsNullOrEmpty(name) ? file?.FileName : name);
        }

        private static async Task Record(HttpContext ctx, ServerStore store)
        {
            var r = new ReceivedRequest
            {
                Method = ctx.Request.Method,
                Path = ctx.Request.Path.Value,
                Query = ctx.Request.QueryString.Value,
                Time = DateTime.Now
            };
            if (ctx.Request.HasFormContentType)
            {
                var form = await ctx.Request.ReadFormAsync();
                r.Form = form.Keys.ToDictionary(k => k, k => form[k].ToString());
                var file = form.Files.FirstOrDefault();
                r.FileName = file?.FileName;
                r.FileLength = file?.Length ?? 0;
            }
            else if (ctx.Request.ContentLength > 0 || ctx.Request.Headers.TransferEncoding.Count > 0)
            {
                ctx.Request.EnableBuffering();
                using var reader = new StreamReader(ctx.Request.Body, leaveOpen: true);
                r.Body = await reader.ReadToEndAsync();
                ctx.Request.Body.Position = 0;
            }
            store.Record(r);
        }
    }
}
