/*
 * Forwards load and save calls to FuplaModelService and passes itself as the report sender, so any
 * report raised during an operation goes out through the NewReport event. Each file-based method
 * sets _currentFileName before calling the service and resets it to null afterwards, and
 * ThrowReport uses that name to fill in reports that carry no file name. Save and SaveAs choose
 * the service method by the model's runtime type, and Load tries the fupla format before the
 * template format.
 */
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
  public class FuplaModelServiceWrapper : IReportSender, IReportNotifier
  {
    /// <summary>
    /// Raised once for each report passed to ThrowReport; with no subscribers, reports are dropped.
    /// </summary>
    public event NewReportEventHandler NewReport;

    /// <summary>
    /// Holds a file name only while a file operation runs and is null between calls, so reports
    /// raised outside one keep their own FileName.
    /// </summary>
    private string _currentFileName;


    #region IReportSender Members

    public void ThrowReport(Report report)
    {
      if (NewReport != null)
      {
        // A file name already set on the report wins; only a null or empty one is filled in.
        if (string.IsNullOrEmpty(report.FileName) && !string.IsNullOrEmpty(_currentFileName))
          report.FileName = _currentFileName;
        NewReport(report);
      }
    }
    #endregion

    /// <summary>
    /// Returns false when the model is neither a FuplaFile nor a TemplateFile, because neither save
    /// branch runs.
    /// </summary>
    public bool SaveAs(IFuplaModel model, string asFileName)
    {
      bool ok = false;

      _currentFileName = asFileName;

      FuplaFile fuplaFileModel = model as FuplaFile;
      if (fuplaFileModel != null)
      {
        ok = FuplaModelService.SaveFuplaFile(fuplaFileModel, asFileName, this);
      }

      TemplateFile templateFileModel = model as TemplateFile;
      if (templateFileModel != null)
      {
        ok = FuplaModelService.SaveTemplateToFile(templateFileModel, asFileName, this);
      }

      _currentFileName = null;

      return ok;
    }

    public bool Save(IFuplaModel model)
    {
      bool ok = false;
      // The model's own FullFileName serves as both the save target and the name stamped on
      // reports.
      _currentFileName = model.FullFileName;

      FuplaFile fuplaFileModel = model as FuplaFile;
      if (fuplaFileModel != null)
      {
        ok = FuplaModelService.SaveFuplaFile(fuplaFileModel, model.FullFileName, this);
      }

      TemplateFile templateFileModel = model as TemplateFile;
      if (templateFileModel != null)
      {
        ok = FuplaModelService.SaveTemplateToFile(templateFileModel, model.FullFileName, this);
      }
      _currentFileName = null;

      return ok;
    }

    /// <summary>
    /// When the fupla loader returns null, the template loader is tried; the result is null if both
    /// fail, and reports from the first attempt are still forwarded.
    /// </summary>
    public IFuplaModel Load(string filename)
    {
      _currentFileName = filename;
      IFuplaModel fuplaFileModel = FuplaModelService.LoadFuplaFile(filename, this);
      if (fuplaFileModel == null)
      {
        fuplaFileModel = FuplaModelService.LoadTemplateFromFile(filename, this);
      }

      _currentFileName = null;
      return fuplaFileModel;
    }

    public T Load<T>(string filename) where T : class, IFuplaModel
    {
      _currentFileName = filename;
      IFuplaModel fuplaFileModel = FuplaModelService.LoadFuplaFile(filename, this);
      // The fallback also runs when the fupla loader succeeds but its model is not a T, for
      // example when T is TemplateFile.
      if (!(fuplaFileModel is T))
      {
        fuplaFileModel = FuplaModelService.LoadTemplateFromFile(filename, this);
      }

      // A model of the wrong type is discarded, so callers get null rather than an unexpected
      // type.
      if (!(fuplaFileModel is T))
      {
        fuplaFileModel = null;
      }

      _currentFileName = null;
      return fuplaFileModel as T;
    }

    /// <summary>
    /// No file name is set here, so reports from string-based loading are not stamped.
    /// </summary>
    public TemplateFile LoadTemplateFromBase64String(string serializedTemplate)
    {
      return FuplaModelService.LoadTemplateFromBase64String(serializedTemplate, this);
    }

    public string SaveTemplateToBase64String(TemplateFile templateModel)
    {
      return FuplaModelService.SaveTemplateToBase64String(templateModel, this);
    }

    public bool LoadProbeFile(string probesFileName, IFuplaModel targetModel, out ProbeFileInfos infos)
    {
      _currentFileName = probesFileName;
      bool retVal = FuplaModelService.LoadProbeFile(probesFileName, targetModel, out infos, this);
      _currentFileName = null;
      return retVal;
    }

  }
}
