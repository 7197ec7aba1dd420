/*
 * Keeps one database context for the whole program and maps each repository interface to its class
 * in the resolver. SetContext must run before any repository is built, since ReportRepository and
 * VisitRepository copy DataContext in their constructors; calling it again affects only
 * repositories built afterwards.
 */
using Dorvetec.Trinethra.Persistance;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories.Db
{
    /// <summary>
    /// Holds the program's shared database context and registers the repositories with the resolver.
    /// </summary>
    public static class Repository
    {
        public static TrinethraDbContext DataContext { get; private set; }

        public static void SetContext()
        {
            DataContext = new TrinethraDbContext();
        }

        public static void RegisterRepos()
        {
            Resolver.Register<IPatientRepository, PatientRepository>();
            Resolver.Register<IImageRepository, ImageRepository>();
            Resolver.Register<IReviewRepository, ReviewRepository>();
            Resolver.Register<ISettingsRepository, SettingsRepository>();
            Resolver.Register<IStatusRepository, StatusRepository>();
            Resolver.Register<IVisitRepository, VisitRepository>();
            Resolver.Register<IReportRepository, ReportRepository>();
        }
    }
}
