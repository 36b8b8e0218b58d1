using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BimModelChecker.UI;

namespace BimModelChecker.Commands;

/// <summary>
/// The ribbon button's command (App registers it by this full name). The window is shown modeless:
/// its Revit work runs through an external event, which Revit runs only while no modal loop is open.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class ShowCheckerCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            new CheckerWindow(commandData.Application).Show();
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            message = ex.Message;
            return Result.Failed;
        }
    }
}
