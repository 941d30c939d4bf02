/*
 * Two choices for a file name: generated automatically or entered.
 */
namespace PressureSensorViewer.Core.Models.DataStoring
{
    public enum FileNameLogicOption
    {
        GenerateFileName,
        EnterFileName,
    }
}
