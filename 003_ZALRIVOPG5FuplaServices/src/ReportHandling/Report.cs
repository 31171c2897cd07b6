namespace ZALRIVO.PG5.Fupla.Services.ReportHandling
{
    /// <summary>
    /// A problem found while loading, saving or editing, identified by its source and number, with
    /// the parameters of its message.
    /// </summary>
    public class Report
    {
        protected Report( ReportSource source, int number, ReportLevel level, params object[] parameters )
        {
            Source = source;
            Number = number;
            Parameters = parameters ?? new object[0];
        }

        public ReportSource Source { get; private set; }
        public int Number { get; private set; }
        public object[] Parameters { get; private set; }

        /// <summary>
        /// The translated message, set by the derived report.
        /// </summary>
        public string LocalizedMessage { get; protected set; }

        /// <summary>
        /// The file in progress when the report was raised, if known.
        /// </summary>
        public string FileName { get; set; }

        public override string ToString()
        {
            return LocalizedMessage;
        }
    }

    /// <summary>
    /// Severity of a report.
    /// </summary>
    public enum ReportLevel
    {
        Minor,
        Warning,
        Error1,
        ERROR,
        Fatal
    }

    /// <summary>
    /// The part of the program that raised a report; also the section of its translations.
    /// </summary>
    public enum ReportSource
    {
        Model
    }

    /// <summary>
    /// Receives the reports raised by a call.
    /// </summary>
    public interface IReportSender
    {
        void ThrowReport( Report report );
    }

    /// <summary>
    /// Passes reports on to its subscribers.
    /// </summary>
    public interface IReportNotifier
    {
        event NewReportEventHandler NewReport;
    }

    public delegate void NewReportEventHandler( Report report );
}
