/*
 * Gives each service its API and manuals base URLs, both built from one server address setting.
 */
namespace JalveNix.Tecnicos.Services {
    public abstract class ServiceBase {
        public readonly string ServiceURL = (System.Environment.GetEnvironmentVariable("JALVENIX_SERVER_URL") ?? "https://pos-venda.service.example") + "/api";
        public readonly string GuideURL = (System.Environment.GetEnvironmentVariable("JALVENIX_SERVER_URL") ?? "https://pos-venda.service.example") + "/manuais/";
    }
}
