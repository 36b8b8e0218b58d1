/*
 * Runs the enabled checks of a checkset against a Revit document and turns each check into result
 * rows with status, message, element details and counts. Run opens a per-run cache, and RunCore
 * runs ordinary checks first and referencedChecksPassed checks last, so the last group can read
 * the statuses the first group recorded. RunCheck validates a check's configuration, then
 * dispatches on the rule's "type" to a handler. Most handlers gather elements through
 * CollectElements (target filters plus phase filter), test a predicate, and build rows and
 * metrics. The collection, phase, report, MEP and warning caches are filled only while
 * _runCacheActive is true and are emptied by EndRunCache. Configuration problems are thrown as
 * RuleConfigurationException and come back as ConfigurationError rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Text.Json;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using BimModelChecker.Models;
namespace BimModelChecker.Services { public class RuleEngine {
    /// <summary>
    /// Parameter lookup service shared by every check; BeginRunCache and EndRunCache call its
    /// BeginRun and EndRun around each run.
    /// </summary>
    private readonly ParameterService _parameters = new ParameterService();
    private readonly CorporateEirService _eirService = new CorporateEirService();
    /// <summary>
    /// Per-run state that RunCore overwrites at the start of every run. Parameter mappings compare
    /// names case-insensitively. Phase order maps a phase id to its position in the document's
    /// phase list, and MatchesPhaseFilterCore compares phases by that position.
    /// </summary>
    private Checkset _checkset; private Document _doc; private IDictionary<string,string> _parameterMappings=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase); private ISet<long> _selectedPhaseIds=new HashSet<long>(); private IDictionary<long,int> _phaseOrder=new Dictionary<long,int>();
    /// <summary>
    /// Element lists cached by BuildCollectionKey, and the phase-filter outcome per element id.
    /// Both are filled only while the run cache is active.
    /// </summary>
    private readonly Dictionary<string,IList<Element>> _elementCollections=new Dictionary<string,IList<Element>>(StringComparer.Ordinal); private readonly Dictionary<long,bool> _phaseMatches=new Dictionary<long,bool>();
    /// <summary>
    /// Row details cached per element id for CreateElementRow, and the load element ids of each
    /// electrical circuit, keyed by circuit id, for IsElectricalLoad.
    /// </summary>
    private readonly Dictionary<long,ElementReportInfo> _reportInfo=new Dictionary<long,ElementReportInfo>(); private readonly Dictionary<long,HashSet<long>> _electricalLoads=new Dictionary<long,HashSet<long>>();
    private readonly Dictionary<long,MepSystemEvidence> _systemEvidence=new Dictionary<long,MepSystemEvidence>();
    /// <summary>
    /// MEP evidence per element, keyed by the string built in ReadMepEvidence (element id, mode
    /// flags and sorted domains).
    /// </summary>
    private readonly Dictionary<string,MepElementEvidence> _mepEvidence=new Dictionary<string,MepElementEvidence>(StringComparer.Ordinal);
    /// <summary>
    /// Timing entries for the last run, exposed through LastRunTimings and cleared when the next
    /// run begins.
    /// </summary>
    private readonly List<RuleRunTiming> _lastRunTimings=new List<RuleRunTiming>();
    /// <summary>
    /// _runCacheActive gates every cache. _cachedElementReferences counts the elements held in
    /// _elementCollections toward its size cap. _runWarnings holds the document warnings, loaded
    /// once per run. _runEmptyValues is the snapshot of the global "emptyValues" list taken when
    /// the run begins.
    /// </summary>
    private bool _runCacheActive; private int _cachedElementReferences; private IList<FailureMessage> _runWarnings; private IList<string> _runEmptyValues;
    /// <summary>
    /// Runs every enabled check, with no parameter mappings and no phase restriction.
    /// </summary>
    public IList<CheckResultRow> Run(Document doc, Checkset checkset) { return Run(doc, checkset, null, null); }
    public IList<CheckResultRow> Run(Document doc, Checkset checkset, ISet<string> selectedCheckIds, IDictionary<string,string> parameterMappings) { return Run(doc,checkset,selectedCheckIds,parameterMappings,null); }
    /// <summary>
    /// EndRunCache sits in finally, so the caches and the ParameterService run state are released
    /// even when RunCore throws, and no cached element or warning outlives the run.
    /// </summary>
    public IList<CheckResultRow> Run(Document doc, Checkset checkset, ISet<string> selectedCheckIds, IDictionary<string,string> parameterMappings, IEnumerable<long> selectedPhaseIds) { try { BeginRunCache(doc,checkset); return RunCore(doc,checkset,selectedCheckIds,parameterMappings,selectedPhaseIds); } finally { EndRunCache(); } }
    /// <summary>
    /// A check is selected when it is enabled and either no selection set is given or the set
    /// contains its id. The first pass skips referencedChecksPassed rules. The second pass runs
    /// only those rules, so their dependencies already have statuses however the checkset is
    /// ordered. Each check's status is the most severe status among its rows, and the statuses
    /// dictionary is case-insensitive. Because the second pass also records statuses, a summary
    /// check can depend on another summary check that appears earlier in the list.
    /// </summary>
    private IList<CheckResultRow> RunCore(Document doc, Checkset checkset, ISet<string> selectedCheckIds, IDictionary<string,string> parameterMappings, IEnumerable<long> selectedPhaseIds) { _doc=doc; _checkset=checkset; _parameterMappings=parameterMappings??new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase); _selectedPhaseIds=new HashSet<long>(selectedPhaseIds??Enumerable.Empty<long>()); _phaseOrder=BuildPhaseOrder(doc); var rows=new List<CheckResultRow>(); var statuses=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase); Func<CheckDefinition,bool> isSelected=c=>c.enabled && (selectedCheckIds==null || selectedCheckIds.Contains(c.id)); foreach(var check in checkset.checks.Where(isSelected)) if(GetString(check.rule,"type")!="referencedChecksPassed"){var r=RunTimedCheck(check,statuses); NormalizeIssueCounts(r); rows.AddRange(r); statuses[check.id]=CheckStatuses.GetMostSevere(r.Select(x=>x.Status));} foreach(var check in checkset.checks.Where(c=>isSelected(c)&&GetString(c.rule,"type")=="referencedChecksPassed")){var r=RunTimedCheck(check,statuses); NormalizeIssueCounts(r); rows.AddRange(r); statuses[check.id]=CheckStatuses.GetMostSevere(r.Select(x=>x.Status));} return rows; }
    /// <summary>
    /// Phases are numbered 0, 1, 2… in the order doc.Phases yields them. A null document gives an
    /// empty map, and with an empty map every element passes the phase filter.
    /// </summary>
    private static IDictionary<long,int> BuildPhaseOrder(Document doc){ var result=new Dictionary<long,int>(); if(doc==null) return result; int index=0; foreach(Autodesk.Revit.DB.Phase phase in doc.Phases){ result[RevitId.Value(phase.Id,-1)]=index; index++; } return result; }
    /// <summary>
    /// With no selected phases, or a null element, everything matches. Results are memoised per
    /// element id only during a run, and only up to 250000 entries; beyond that they are computed
    /// each time.
    /// </summary>
    private bool MatchesPhaseFilter(Element element){ if(_selectedPhaseIds==null||_selectedPhaseIds.Count==0||element==null) return true; long elementId=RevitId.Value(element.Id,-1); bool cached; if(_runCacheActive && _phaseMatches.TryGetValue(elementId,out cached)) return cached; bool value=MatchesPhaseFilterCore(element); if(_runCacheActive && _phaseMatches.Count<250000) _phaseMatches[elementId]=value; return value; }
    /// <summary>
    /// An element belongs to a selected phase when it was created at or before that phase and is
    /// not demolished at or before it. For example, with phases Existing=0 and New=1, an element
    /// created in Existing and demolished in New matches a selection of Existing (0&lt;=0 and
    /// 1&gt;0) but not New (1&gt;1 is false). Elements with no created phase, or a phase missing
    /// from the order map, always match. Selected ids unknown to the map are ignored. Any Revit
    /// error is rethrown with the element id and ends up as an ExecutionError row.
    /// </summary>
    private bool MatchesPhaseFilterCore(Element element){ try{ ElementId createdPhaseId=element.CreatedPhaseId; if(createdPhaseId==null || createdPhaseId==ElementId.InvalidElementId) return true; int createdOrder; if(!_phaseOrder.TryGetValue(RevitId.Value(createdPhaseId,-1),out createdOrder)) return true; int? demolishedOrder=null; ElementId demolishedPhaseId=element.DemolishedPhaseId; int order; if(demolishedPhaseId!=null && demolishedPhaseId!=ElementId.InvalidElementId && _phaseOrder.TryGetValue(RevitId.Value(demolishedPhaseId,-1),out order)) demolishedOrder=order; foreach(long selectedId in _selectedPhaseIds){ if(!_phaseOrder.TryGetValue(selectedId,out int selectedOrder)) continue; if(createdOrder<=selectedOrder && (!demolishedOrder.HasValue || demolishedOrder.Value>selectedOrder)) return true; } return false; }catch(Exception ex){ throw new InvalidOperationException("Не удалось определить стадию элемента "+RevitId.Value(element.Id,-1)+".",ex); } }
    /// <summary>
    /// A null sequence yields an empty list; otherwise each element goes through the cached phase
    /// test.
    /// </summary>
    private IList<Element> FilterByPhase(IEnumerable<Element> elements){ return elements==null ? new List<Element>() : elements.Where(MatchesPhaseFilter).ToList(); }
    /// <summary>
    /// Validation runs first inside the try block, so a malformed rule yields a single
    /// ConfigurationError row before any element is collected. Any other exception becomes an
    /// ExecutionError row, so one failing check does not stop the remaining checks in RunCore.
    /// </summary>
    private List<CheckResultRow> RunCheck(CheckDefinition check, IDictionary<string,string> statuses) { try { string type=GetString(check.rule,"type"); ValidateCheckConfiguration(check); switch(type){
        // Nothing is evaluated for manualReview: one Manual row carries the rule's expectedResult
        // text as its message.
        case "manualReview": return new List<CheckResultRow>{CreateCheckRow(check,"Manual",GetString(check.rule,"expectedResult"))};
        case "warningCount": return RunWarningCount(check);
        case "cadImportCount": return RunCadImportCount(check);
        case "inPlaceFamilyCount": return RunInPlaceFamilyCount(check);
        case "pinnedElementCount": return RunPinnedElementCount(check);
        case "unplacedViewCount": return RunUnplacedViewCount(check);
        case "gridsAndLinksPinned": return RunGridsAndLinksPinned(check);
        // The "Уровень" label is also the key GetCurrentValue uses to report the element's level
        // name as the current value.
        case "levelAssigned": return RunElementCheck(check,e=>ElementInfoService.HasLevel(_doc,e),"Уровень");
        case "levelNameDoesNotMatch": return RunLevelNameDoesNotMatch(check);
        case "boundingBoxDistanceFromProjectOrigin": return RunBoundingBoxDistance(check);
        case "parameterExists": return RunParameterExists(check);
        case "parameterNotEmpty": return RunParameterNotEmpty(check);
        case "allParametersNotEmpty": return RunAllParametersNotEmpty(check);
        case "anyParameterNotEmpty": return RunAnyParameterNotEmpty(check);
        case "parameterGreaterThan": return RunParameterGreaterThan(check);
        case "anyParameterGreaterThan": return RunAnyParameterGreaterThan(check);
        case "allParametersGreaterThan": return RunAllParametersGreaterThan(check);
        case "parameterInList": return RunParameterInList(check);
        case "parameterNotInList": return RunParameterNotInList(check);
        case "propertyEquals": return RunPropertyEquals(check);
        // HasHost passes any element that is not a FamilyInstance, so only family instances
        // without a host fail.
        case "hostExists": return RunElementCheck(check,HasHost,"Host");
        case "fromRoomToRoomAssigned": return RunFromRoomToRoomAssigned(check);
        case "genericModelAllowedByName": return RunGenericModelAllowedByName(check);
        case "genericModelNameMatches": return RunGenericModelNameMatches(check);
        case "materialAssigned": return RunMaterialAssigned(check);
        case "pipeSlopeAssigned": return RunPipeSlopeAssigned(check);
        case "systemAssigned": return RunSystemAssigned(check);
        case "mepConnectivity": return RunMepConnectivity(check);
        case "ductSizeAssigned": return RunDuctSizeAssigned(check);
        case "noDuplicateRevitLinks": return RunNoDuplicateRevitLinks(check);
        case "allRequirements": return RunAllRequirements(check);
        case "eirRequiredParameters": return RunEirRequiredParameters(check);
        case "referencedChecksPassed": return RunReferencedChecks(check,statuses);
        // Unknown rule types are reported as NotSupported rows instead of errors.
        default: return new List<CheckResultRow>{CreateCheckRow(check,"NotSupported","Тип правила пока не реализован: "+type)};
    } } catch (RuleConfigurationException ex) { return new List<CheckResultRow>{CreateCheckRow(check,"ConfigurationError",ex.Message)}; } catch (Exception ex) { return new List<CheckResultRow>{CreateCheckRow(check,"ExecutionError","Ошибка выполнения проверки: "+ex.Message)}; } }
    /// <summary>
    /// Exact mode applies when GUIDs come from failureDefinitionIds (filter and rule level) or from
    /// "Class.Property" names resolved by reflection on BuiltInFailures; each GUID must parse and
    /// be registered. It compares the matching-warning count with "value". Without GUIDs, a
    /// non-blank keyword list is required and the status is always Manual. With a phase selection,
    /// a warning survives if it has no failing elements or any of them is in phase. Example: value
    /// 0 and two warnings with three elements each give six rows, each with CurrentValue "2" and
    /// IssueCount 2.
    /// </summary>
    private List<CheckResultRow> RunWarningCount(CheckDefinition check){var filter=GetDictionary(check.rule,"filter"); var guidValues=GetStringList(GetValue(filter,"failureDefinitionIds")).Concat(GetStringList(GetValue(check.rule,"failureDefinitionIds"))).ToList(); var guids=new HashSet<Guid>(); foreach(var raw in guidValues){ if(!Guid.TryParse(raw,out var g)) throw new RuleConfigurationException("Некорректный FailureDefinitionId: "+raw); guids.Add(g);} if(guids.Count>0){var registry=Autodesk.Revit.ApplicationServices.Application.GetFailureDefinitionRegistry(); foreach(var g in guids) if(registry.FindFailureDefinition(new Autodesk.Revit.DB.FailureDefinitionId(g))==null) throw new RuleConfigurationException("FailureDefinitionId не зарегистрирован в текущем Revit: "+g);} foreach(var name in GetStringList(GetValue(filter,"failureDefinitions"))){ var parts=(name??string.Empty).Split('.'); if(parts.Length!=2) throw new RuleConfigurationException("Некорректное имя BuiltInFailures: "+name); var prop=typeof(Autodesk.Revit.DB.BuiltInFailures).GetNestedType(parts[0],BindingFlags.Public)?.GetProperty(parts[1],BindingFlags.Public|BindingFlags.Static); if(prop==null || prop.PropertyType!=typeof(Autodesk.Revit.DB.FailureDefinitionId) || prop.GetIndexParameters().Length!=0) throw new RuleConfigurationException("Неизвестный BuiltInFailures: "+name); if(!(prop.GetValue(null) is Autodesk.Revit.DB.FailureDefinitionId definition)) throw new RuleConfigurationException("Не удалось определить BuiltInFailures: "+name); guids.Add(definition.Guid);} var keywords=ResolveStringList(GetValue(filter,"keywords")); if(keywords.Any(string.IsNullOrWhiteSpace)) throw new RuleConfigurationException("Фильтр предупреждений содержит пустое ключевое слово."); bool exact=guids.Count>0; if(!exact && keywords.Count==0) throw new RuleConfigurationException("Задайте failureDefinitionIds или явно ограниченный фильтр keywords."); int expected=RuleValueSemantics.RequireCount(GetValue(check.rule,"value"),"value"); var warnings=GetRunWarnings().Where(w=>exact ? guids.Contains(w.GetFailureDefinitionId().Guid) : MatchesAny(w.GetDescriptionText(),keywords)).ToList(); if(_selectedPhaseIds.Count>0) warnings=warnings.Where(w=>{var elements=w.GetFailingElements().Select(id=>_doc.GetElement(id)).Where(e=>e!=null).ToList(); return elements.Count==0 || elements.Any(MatchesPhaseFilter);}).ToList(); string baseStatus=exact ? (warnings.Count==expected?"Passed":FailureStatus(check)) : "Manual"; string note=exact?"Проверены указанные FailureDefinitionId.":"Ограниченный поиск по тексту предупреждений. Отсутствие совпадений не подтверждает отсутствие проблемы."; var rows=new List<CheckResultRow>(); foreach(var w in warnings){ string warningMessage=note+" "+w.GetDescriptionText()+" [FailureDefinitionId: "+w.GetFailureDefinitionId().Guid+"]"; var elements=w.GetFailingElements().Select(id=>_doc.GetElement(id)).Where(e=>e!=null).ToList(); if(_selectedPhaseIds.Count>0 && elements.Count==0) warningMessage+=" Стадия не определима: у предупреждения нет доступных связанных элементов."; if(elements.Count==0) rows.Add(CreateCheckRow(check,baseStatus,warningMessage,warnings.Count.ToString(),expected.ToString())); else foreach(var e in elements) rows.Add(CreateElementRow(check,e,baseStatus,warningMessage,"Revit warning",warnings.Count.ToString(),expected.ToString()));} if(rows.Count==0) rows.Add(CreateCheckRow(check,baseStatus,note+" Совпадений: "+warnings.Count+".",warnings.Count.ToString(),expected.ToString())); foreach(var row in rows) row.IssueCount=baseStatus=="Passed"?0:warnings.Count; return rows; }
    /// <summary>
    /// Imports of every kind are collected. The onlyNotLinked flag, when true, drops linked CAD so
    /// only imported CAD is counted.
    /// </summary>
    private List<CheckResultRow> RunCadImportCount(CheckDefinition check){var imports=new FilteredElementCollector(_doc).OfClass(typeof(ImportInstance)).WhereElementIsNotElementType().Cast<ImportInstance>()
            .Where(i=>!ValueConverter.ToBool(GetValue(check.rule,"onlyNotLinked")) || !i.IsLinked)
            .Cast<Element>().Where(MatchesPhaseFilter).ToList();
        // The expected count is fixed at 0, so any remaining import fails with one row per import.
        return BuildCountRows(check,imports,0,"CAD/Import");}
    /// <summary>
    /// An empty or missing includeCategories list means every category. Only instances whose family
    /// is in-place are counted, and each one is reported against an expected count of 0.
    /// </summary>
    private List<CheckResultRow> RunInPlaceFamilyCount(CheckDefinition check){var allowedCategories=ResolveCategories(GetValue(check.rule,"includeCategories")).ToHashSet(); var inPlace=new FilteredElementCollector(_doc).OfClass(typeof(FamilyInstance)).WhereElementIsNotElementType().OfType<FamilyInstance>().Where(fi=>fi.Category!=null).Where(fi=>allowedCategories.Count==0 || allowedCategories.Contains((BuiltInCategory)RevitId.Value(fi.Category.Id,-1))).Where(fi=>fi.Symbol?.Family?.IsInPlace==true).Cast<Element>().Where(MatchesPhaseFilter).ToList(); return BuildCountRows(check,inPlace,0,"In-place family");}
    /// <summary>
    /// Instances without a category, views, sheets, grids, Revit links and linked imports are
    /// excluded before counting pinned elements. The total is compared with warningLimit, and any
    /// excess gives Warning rows, never Failed.
    /// </summary>
    private List<CheckResultRow> RunPinnedElementCount(CheckDefinition check){int limit=GetWarningLimit(check); var pinned=new FilteredElementCollector(_doc).WhereElementIsNotElementType().Where(e=>e.Category!=null).Where(e=>!(e is View)).Where(e=>!(e is ViewSheet)).Where(e=>!(e is Grid)).Where(e=>!(e is RevitLinkInstance)).Where(e=>!IsLinkedImport(e)).Where(e=>e.Pinned).Where(MatchesPhaseFilter).ToList(); return BuildWarningCountRows(check,pinned,limit,"Закрепление");}
    /// <summary>
    /// Grids, Revit link instances and linked CAD imports are gathered, then phase-filtered. Every
    /// unpinned one gives a Failed row with current "False" and expected "True". An empty set is
    /// NotApplicable, not Passed.
    /// </summary>
    private List<CheckResultRow> RunGridsAndLinksPinned(CheckDefinition check){var elements=new List<Element>(); elements.AddRange(new FilteredElementCollector(_doc).OfClass(typeof(Grid)).WhereElementIsNotElementType().ToElements()); elements.AddRange(new FilteredElementCollector(_doc).OfClass(typeof(RevitLinkInstance)).WhereElementIsNotElementType().ToElements()); elements.AddRange(new FilteredElementCollector(_doc).OfClass(typeof(ImportInstance)).WhereElementIsNotElementType().Cast<ImportInstance>().Where(i=>i.IsLinked).Cast<Element>()); elements=elements.Where(MatchesPhaseFilter).ToList(); if(elements.Count==0) return NotApplicable(check,"Нет применимых объектов для проверки."); var failed=elements.Where(e=>!e.Pinned).Select(e=>CreateElementRow(check,e,"Failed",FormatMessage(check),"Pinned","False","True")).ToList(); return failed.Count==0?Passed(check,"Все оси и связи закреплены."):failed;}
    private static bool IsLinkedImport(Element element){ return element is ImportInstance import && import.IsLinked; }
    /// <summary>
    /// A view counts as placed when a viewport or a schedule sheet instance on a sheet refers to
    /// it. Element rows are then relabelled for the report: the category becomes the view group
    /// name and the type becomes the view name. The single Passed row has no ElementId and is left
    /// unchanged.
    /// </summary>
    private List<CheckResultRow> RunUnplacedViewCount(CheckDefinition check){int limit=GetWarningLimit(check); var placedViewIds=new HashSet<ElementId>(new FilteredElementCollector(_doc).OfClass(typeof(Viewport)).Cast<Viewport>().Select(v=>v.ViewId)); foreach(ElementId id in new FilteredElementCollector(_doc).OfClass(typeof(ScheduleSheetInstance)).Cast<ScheduleSheetInstance>().Select(s=>s.ScheduleId)) placedViewIds.Add(id); var unplaced=new FilteredElementCollector(_doc).OfClass(typeof(View)).Cast<View>().Where(IsCountableUnplacedView).Where(v=>!placedViewIds.Contains(v.Id)).Cast<Element>().ToList(); var rows=BuildWarningCountRows(check,unplaced,limit,"Вид вне листа"); foreach(var row in rows){ if(!row.ElementId.HasValue) continue; var view=_doc.GetElement(row.UniqueId) as View; row.Category=GetViewGroupName(view); row.FamilyName="Вид"; row.TypeName=view?.Name ?? row.TypeName;} return rows;}
    /// <summary>
    /// The predicate passes when the level name is blank or does not match the pattern, so only
    /// elements whose level name matches the pattern are reported. The pattern may be a "$"
    /// reference to a global parameter.
    /// </summary>
    private List<CheckResultRow> RunLevelNameDoesNotMatch(CheckDefinition check){string pattern=ResolveString(GetString(check.rule,"value")); return RunElementCheck(check,e=>{string name=ElementInfoService.GetLevelName(_doc,e); return string.IsNullOrWhiteSpace(name) || !Regex.IsMatch(name,pattern);},"Уровень","Не соответствует "+pattern);}
    /// <summary>
    /// The distance is the largest distance from the internal origin over all eight corners of the
    /// bounding box, after applying the box transform. For a box from (0,0,0) to (3,4,0) with an
    /// identity transform, the farthest corner is (3,4,0), 5 feet away, and that value is then
    /// converted to meters. Elements without a box give NotApplicable rows and are left out of the
    /// totals. Such a row also prevents the single Passed row.
    /// </summary>
    private List<CheckResultRow> RunBoundingBoxDistance(CheckDefinition check){double limit=RequiredNumeric(check.rule,"valueMeters",true); var rows=new List<CheckResultRow>(); int total=0,passed=0; foreach(var element in CollectElements(check)){ var box=element.get_BoundingBox(null); if(box==null){rows.Add(CreateElementRow(check,element,"NotApplicable","У элемента нет доступных габаритов.","Distance"));continue;} double distance=0; foreach(double x in new[]{box.Min.X,box.Max.X}) foreach(double y in new[]{box.Min.Y,box.Max.Y}) foreach(double z in new[]{box.Min.Z,box.Max.Z}) distance=Math.Max(distance,box.Transform.OfPoint(new XYZ(x,y,z)).GetLength()); double meters=ValueConverter.FeetToDisplayMeters(distance); total++; if(meters<=limit) passed++; else rows.Add(CreateElementRow(check,element,"Failed",$"Крайняя точка габаритов удалена от внутреннего начала координат примерно на {meters:0.##} м.","Distance",meters.ToString("R"),"<= "+limit+" м")); } if(rows.Count==0) rows=total==0?NotApplicable(check,"Нет применимых объектов для проверки."):Passed(check,"Проверка пройдена."); SetMetric(rows,total,passed); return rows; }
    /// <summary>
    /// The check passes when FindParameter locates the parameter under its name, its mapping or any
    /// alias, whatever its value.
    /// </summary>
    private List<CheckResultRow> RunParameterExists(CheckDefinition check){var name=GetParameterDisplayName(check.rule); var aliases=GetAliases(check.rule); return RunElementCheck(check,e=>FindParameter(e,name,aliases)!=null,name,"Параметр существует");}
    private List<CheckResultRow> RunParameterNotEmpty(CheckDefinition check){var name=GetParameterDisplayName(check.rule); var aliases=GetAliases(check.rule); return RunElementCheck(check,e=>IsParameterFilled(FindParameter(e,name,aliases)),name,"Заполнено");}
    /// <summary>
    /// When the rule has no "parameters" list, the single parameter named on the rule is used. One
    /// test is counted per element and parameter pair.
    /// </summary>
    private List<CheckResultRow> RunAllParametersNotEmpty(CheckDefinition check){var requirements=GetRuleParameterRequirements(check); if(requirements.Count==0){string one=GetParameterDisplayName(check.rule); if(!string.IsNullOrWhiteSpace(one)) requirements.Add(new ParameterRequirement{Name=one,Aliases=GetAliases(check.rule)});} return RunParameterRequirementCheck(check,requirements,p=>IsParameterFilled(p),"Заполнено");}
    /// <summary>
    /// The comparison uses Revit internal units, with 0 as the threshold when "value" is absent. A
    /// missing parameter fails.
    /// </summary>
    private List<CheckResultRow> RunParameterGreaterThan(CheckDefinition check){var name=GetParameterDisplayName(check.rule); var aliases=GetAliases(check.rule); double value=check.rule.ContainsKey("value")?RequiredNumeric(check.rule,"value"):0.0; var requirements=new List<ParameterRequirement>{new ParameterRequirement{Name=name,Aliases=aliases,MinValue=value}}; return RunParameterRequirementCheck(check,requirements,p=>p!=null && ValueConverter.ParameterToDouble(p)>value,"> "+value+" (внутренние единицы Revit)");}
    /// <summary>
    /// Each entry's own "value" overrides the rule-level threshold for that entry. The element
    /// passes as soon as one parameter exceeds its threshold. The expected text shows only the
    /// rule-level threshold.
    /// </summary>
    private List<CheckResultRow> RunAnyParameterGreaterThan(CheckDefinition check){var requirements=GetRuleParameterRequirements(check); double value=check.rule.ContainsKey("value")?RequiredNumeric(check.rule,"value"):0.0; return RunElementCheck(check,e=>requirements.Any(r=>{var p=FindParameter(e,r.Name,r.Aliases); double minimum=r.MinValue??value; return p!=null && ValueConverter.ParameterToDouble(p)>minimum;}),string.Join(" / ",requirements.Select(r=>r.Name)),"> "+value+" (внутренние единицы Revit)");}
    /// <summary>
    /// Metrics count element and parameter pairs. For example, 10 elements with 2 required
    /// parameters give a total of 20, and each failing pair gives its own row.
    /// </summary>
    private List<CheckResultRow> RunAllParametersGreaterThan(CheckDefinition check){
        var requirements=GetRuleParameterRequirements(check);
        double value=check.rule.ContainsKey("value") ? RequiredNumeric(check.rule,"value") : 0.0;
        var rows=new List<CheckResultRow>(); int total=0,passed=0;
        foreach(var element in CollectElements(check)) foreach(var requirement in requirements){
            total++; double min=requirement.MinValue??value; var parameter=FindParameter(element,requirement.Name,requirement.Aliases);
            // A value that TryParameterToDouble cannot read counts as a failure, just like a value
            // at or below the minimum.
            if(ValueConverter.TryParameterToDouble(parameter,out double actual) && actual>min) passed++;
            else rows.Add(CreateElementRow(check,element,FailureStatus(check),FormatMessage(check),requirement.Name,ValueConverter.ParameterToString(parameter),"> "+min+" (внутренние единицы Revit)"));
        }
        if(rows.Count==0) rows=total==0?NotApplicable(check,"Нет применимых объектов для проверки."):Passed(check,"Проверка пройдена."); SetMetric(rows,total,passed); return rows;
    }
    /// <summary>
    /// The element passes if any listed parameter is filled. The report labels the parameters as "A
    /// / B".
    /// </summary>
    private List<CheckResultRow> RunAnyParameterNotEmpty(CheckDefinition check){var requirements=GetRuleParameterRequirements(check); return RunElementCheck(check,e=>requirements.Any(r=>IsParameterFilled(FindParameter(e,r.Name,r.Aliases))),string.Join(" / ",requirements.Select(r=>r.Name)),"Заполнено");}

    /// <summary>
    /// Values are compared after trimming and without regard to case. An empty parameter fails even
    /// though the value list is non-empty.
    /// </summary>
    private List<CheckResultRow> RunParameterInList(CheckDefinition check){var name=GetParameterDisplayName(check.rule); var aliases=GetAliases(check.rule); var values=ResolveStringList(GetValue(check.rule,"values")); return RunElementCheck(check,e=>{var p=FindParameter(e,name,aliases); string current=ValueConverter.ParameterToString(p); return IsParameterFilled(p) && values.Any(v=>string.Equals(v.Trim(),current.Trim(),StringComparison.OrdinalIgnoreCase));},name,string.Join(", ",values));}
    /// <summary>
    /// The negated variant: the parameter must be filled and its trimmed value must differ,
    /// ignoring case, from every listed value. An empty parameter fails here as well.
    /// </summary>
    private List<CheckResultRow> RunParameterNotInList(CheckDefinition check){var name=GetParameterDisplayName(check.rule); var aliases=GetAliases(check.rule); var values=ResolveStringList(GetValue(check.rule,"values")); return RunElementCheck(check,e=>{var p=FindParameter(e,name,aliases); string current=ValueConverter.ParameterToString(p); return IsParameterFilled(p) && !values.Any(v=>string.Equals(v.Trim(),current.Trim(),StringComparison.OrdinalIgnoreCase));},name,"Не: "+string.Join(", ",values));}
    /// <summary>
    /// Both sides are compared as strings, ignoring case, so a configured bool true and the text
    /// "true" both equal the element's "True". Validation limits property to Pinned or Mirrored.
    /// </summary>
    private List<CheckResultRow> RunPropertyEquals(CheckDefinition check){string property=GetString(check.rule,"property"); object expected=GetValue(check.rule,"value"); return RunElementCheck(check,e=>string.Equals(Convert.ToString(GetPropertyValue(e,property)),Convert.ToString(expected),StringComparison.OrdinalIgnoreCase),property,Convert.ToString(expected));}
    /// <summary>
    /// Whether a door is exterior is read from DOOR_IS_EXTERNAL on its type. If that value is
    /// missing, not an integer, or outside 0/1, the door gets a Manual row and is not counted. An
    /// exterior door needs at least one room; an interior door needs both FromRoom and ToRoom.
    /// Elements that are not family instances give NotApplicable rows.
    /// </summary>
    private List<CheckResultRow> RunFromRoomToRoomAssigned(CheckDefinition check){var rows=new List<CheckResultRow>(); int total=0,passed=0; foreach(var element in CollectElements(check)){ if(!(element is FamilyInstance fi)) {rows.Add(CreateElementRow(check,element,"NotApplicable","Элемент не является экземпляром семейства.","FromRoom/ToRoom"));continue;} var p=fi.Symbol?.get_Parameter(BuiltInParameter.DOOR_IS_EXTERNAL); if(p==null || !p.HasValue || p.StorageType!=StorageType.Integer || (p.AsInteger()!=0 && p.AsInteger()!=1)) { rows.Add(CreateElementRow(check,element,"Manual","Назначение двери (внутренняя/наружная) не определено; проверьте связь с помещениями вручную.","FromRoom/ToRoom")); continue;} bool external=p.AsInteger()==1; bool fromRoom=fi.FromRoom!=null; bool toRoom=fi.ToRoom!=null; total++; if(external ? fromRoom || toRoom : fromRoom && toRoom) passed++; else rows.Add(CreateElementRow(check,element,"Failed",external?"Наружная дверь должна быть связана хотя бы с одним помещением.":"Внутренняя дверь должна иметь FromRoom и ToRoom.","FromRoom/ToRoom",fromRoom+"/"+toRoom,external?"FromRoom или ToRoom":"FromRoom и ToRoom"));} if(rows.Count==0) rows=total==0?NotApplicable(check,"Нет применимых объектов для проверки."):Passed(check,"Проверка пройдена."); SetMetric(rows,total,passed); return rows;}
    /// <summary>
    /// The text tested is "TypeName FamilyName". If the rule has no allowedTypeNameRegex, the
    /// global allowedGenericModelTypeNameRegex is used, and the element passes only when the
    /// pattern matches.
    /// </summary>
    private List<CheckResultRow> RunGenericModelAllowedByName(CheckDefinition check){ string pattern=ResolveString(GetString(check.rule,"allowedTypeNameRegex")); if(string.IsNullOrWhiteSpace(pattern)) pattern=ResolveString("$allowedGenericModelTypeNameRegex"); return RunElementCheck(check,e=>Regex.IsMatch(ElementInfoService.GetTypeName(_doc,e)+" "+ElementInfoService.GetFamilyName(_doc,e),pattern),"TypeName",pattern);}
    /// <summary>
    /// The element passes when no forbidden pattern is configured or the pattern does not occur in
    /// "type family name". A match marks it as looking like a structural element.
    /// </summary>
    private List<CheckResultRow> RunGenericModelNameMatches(CheckDefinition check){ string pattern=ResolveString(GetString(check.rule,"forbiddenTypeNameRegex")); return RunElementCheck(check,e=>{string text=ElementInfoService.GetTypeName(_doc,e)+" "+ElementInfoService.GetFamilyName(_doc,e)+" "+e.Name; return string.IsNullOrWhiteSpace(pattern) || !Regex.IsMatch(text,pattern);},"TypeName","Не похоже на конструктив"); }
    private List<CheckResultRow> RunMaterialAssigned(CheckDefinition check){return RunElementCheck(check,HasMaterialAssigned,"Материал","Назначен");}
    private List<CheckResultRow> RunDuctSizeAssigned(CheckDefinition check){return RunElementCheck(check,HasDuctSizeAssigned,"Сечение","Диаметр или ширина/высота > 0");}
    /// <summary>
    /// Link instances are grouped by type name, and every instance after the first in a group
    /// counts as a duplicate. Three instances of one link type give two Failed rows with IssueCount
    /// 2. With no links the check is NotApplicable.
    /// </summary>
    private List<CheckResultRow> RunNoDuplicateRevitLinks(CheckDefinition check){var links=CollectElements(check).OfType<RevitLinkInstance>().ToList(); var duplicates=links.GroupBy(l=>ElementInfoService.GetTypeName(_doc,l)).Where(g=>g.Count()>1).SelectMany(g=>g.Skip(1)).Cast<Element>().ToList(); return links.Count==0?NotApplicable(check,"Нет применимых объектов для проверки."):BuildCountRows(check,duplicates,0,"Дубли Revit-связей");}
    /// <summary>
    /// Combined check: the element must have a level, a filled Mark (alias "Марка"), and a
    /// non-blank type name.
    /// </summary>
    private List<CheckResultRow> RunAllRequirements(CheckDefinition check){return RunElementCheck(check,e=>ElementInfoService.HasLevel(_doc,e)&&IsParameterFilled(FindParameter(e,"Mark",new[]{"Марка"}))&&!string.IsNullOrWhiteSpace(ElementInfoService.GetTypeName(_doc,e)),"Level/Mark/Type","Заполнено");}
    /// <summary>
    /// The matrix lists required attributes per category, and the mapping ties attribute names to
    /// parameter names for one section. Both files must exist. Parsing errors and structure errors
    /// from CorporateEirService are rethrown as configuration errors, so they become
    /// ConfigurationError rows instead of ExecutionError.
    /// </summary>
    private List<CheckResultRow> RunEirRequiredParameters(CheckDefinition check){
        string matrixPath=GetString(check.rule,"matrixPath"); string mappingPath=GetString(check.rule,"mappingPath");
        if(string.IsNullOrWhiteSpace(matrixPath)||string.IsNullOrWhiteSpace(mappingPath)) throw new RuleConfigurationException("Укажите файлы матрицы и маппинга EIR в настройках.");
        if(!File.Exists(matrixPath)||!File.Exists(mappingPath)) throw new RuleConfigurationException("Файл матрицы или маппинга EIR не найден. Проверьте выбранный профиль.");
        // detailLimit defaults to 1000. It must be a valid count and not zero, because it caps how
        // many per-element detail rows EirRunProgress allows.
        int detailLimit=check.rule.ContainsKey("detailLimit") ? RuleValueSemantics.RequireCount(GetValue(check.rule,"detailLimit"),"detailLimit") : 1000;
        if(detailLimit==0) throw new RuleConfigurationException("detailLimit должен быть больше нуля.");
        CorporateEirMatrix matrix; IList<CorporateEirMappingRow> mappingRows;
        try { matrix=_eirService.LoadMatrix(matrixPath); mappingRows=_eirService.LoadMapping(mappingPath); }
        catch (ArgumentException ex){ throw new RuleConfigurationException("Некорректный JSON профиля EIR: "+ex.Message); }
        catch (InvalidOperationException ex){ throw new RuleConfigurationException("Некорректная структура профиля EIR: "+ex.Message); }
        EirProfileValidation.ValidateMatrix(matrix);
        string sectionCode=GetString(check.rule,"sectionCode");
        // A sectionCode on the rule overrides the section code stored in the matrix when the
        // strict mapping is built.
        var mapping=EirProfileValidation.BuildStrictMapping(mappingRows,string.IsNullOrWhiteSpace(sectionCode) ? matrix.sectionCode : sectionCode);
        // When true, attribute names are resolved only through the profile mapping and the user's
        // parameter mappings are ignored; see ResolveEirParameterName.
        bool preferRuleMapping=ValueConverter.ToBool(GetValue(check.rule,"preferRuleMapping"));
        var rows=new List<CheckResultRow>(); var stats=new EirRunProgress(detailLimit);
        var configurationErrors=new HashSet<string>(StringComparer.Ordinal); int configured=0;
        string baseFailureStatus=FailureStatus(check);
        // Only required rows are used. They are grouped by trimmed category name, ignoring case,
        // so each category's elements are collected once. A name that resolves to no Revit
        // category is recorded as a configuration error and its group is skipped.
        foreach(var categoryGroup in matrix.requirements.Where(r=>r.required).GroupBy(r=>r.categoryName.Trim(),StringComparer.OrdinalIgnoreCase)){
            var categories=_eirService.ResolveBuiltInCategories(categoryGroup.Key).ToList();
            if(categories.Count==0){ configurationErrors.Add("Категория EIR не сопоставлена с категорией Revit: "+categoryGroup.Key); continue; }
            var elements=CollectElements(categories);
            var prepared=new List<EirPreparedParameter>();
            // Whether any element of the category is demolished is worked out lazily, at most once
            // per group, and only when a demolition attribute has no mapping.
            bool? demolishedAny=null;
            foreach(var req in categoryGroup){
                string attribute=req.attributeName.Trim();
                string parameterName=ResolveEirParameterName(attribute,mapping,preferRuleMapping);
                // Mapping the floor-data attribute onto the ceiling-data parameter is rejected as
                // a configuration error, and that attribute is skipped.
                if(string.Equals(attribute,"Данные элементов пола",StringComparison.OrdinalIgnoreCase) && string.Equals(parameterName,"Данные элементов потолка",StringComparison.OrdinalIgnoreCase)){ configurationErrors.Add("В профиле обнаружен прежний ошибочный маппинг: Данные элементов пола → Данные элементов потолка. В настройках EIR выберите параметр данных пола"); continue; }
                bool demolition=EirProfileValidation.IsDemolitionAttribute(attribute,parameterName);
                if(string.IsNullOrWhiteSpace(parameterName)){
                    // A missing mapping for a demolition attribute is an error only when the
                    // category actually contains demolished elements. Any other unmapped attribute
                    // is always an error.
                    if(demolition && !demolishedAny.HasValue) demolishedAny=elements.Any(IsDemolished);
                    if(!demolition || demolishedAny==true) configurationErrors.Add("Не задан маппинг обязательного атрибута: "+attribute);
                    continue;
                }
                // An invalid parameter identifier is recorded against the attribute and does not
                // count as configured.
                try { ParameterService.ValidateIdentifier(parameterName); } catch(RuleConfigurationException ex){ configurationErrors.Add(attribute+": "+ex.Message); continue; }
                configured++;
                prepared.Add(new EirPreparedParameter{ParameterName=parameterName,Attributes=new[]{attribute},Demolition=demolition});
            }
            // Attributes that map to the same parameter with the same demolition flag are merged,
            // so the parameter is looked up once per element. For example, attributes A and B both
            // mapped to X become one requirement with Attributes [A, B].
            var uniqueRequirements=prepared.GroupBy(p=>new {p.ParameterName,p.Demolition}).Select(group=>new EirPreparedParameter{ParameterName=group.Key.ParameterName,Demolition=group.Key.Demolition,Attributes=group.SelectMany(p=>p.Attributes).ToArray()}).ToList();
            if(uniqueRequirements.Count==0) continue;
            bool hasDemolitionRequirement=uniqueRequirements.Any(p=>p.Demolition);
            foreach(var element in elements){
                // Demolition status is read only when some requirement needs it. Demolition
                // requirements are skipped for elements that are not demolished.
                bool demolished=hasDemolitionRequirement && IsDemolished(element);
                long stableId=RevitId.Value(element.Id,-1);
                foreach(var requirement in uniqueRequirements){
                    if(requirement.Demolition && !demolished) continue;
                    Parameter parameter;
                    // A lookup error is recorded once per attribute; the HashSet removes repeated
                    // messages across elements. That requirement is then skipped for this element.
                    try { parameter=_parameters.Find(element,_doc,requirement.ParameterName,null,true,null); }
                    catch(RuleConfigurationException ex){ foreach(string attribute in requirement.Attributes) configurationErrors.Add(attribute+": "+ex.Message); continue; }
                    bool filled=IsParameterFilled(parameter);
                    foreach(string attribute in requirement.Attributes){
                        // stats.Record receives each attribute's filled flag and the element id,
                        // and its result decides whether a detail row is added. The totals,
                        // failed-element count and omitted-detail count used below come from the
                        // same object.
                        if(stats.Record(filled,stableId)) rows.Add(CreateElementRow(check,element,baseFailureStatus,"Не заполнен обязательный параметр EIR.",attribute,string.Empty,"Заполнено: "+requirement.ParameterName));
                    }
                }
            }
        }
        // Configuration messages are sorted ordinally and each becomes its own row, reporting how
        // many requirements were configured.
        foreach(string message in configurationErrors.OrderBy(m=>m)) rows.Add(CreateCheckRow(check,"ConfigurationError",message+". Настроено требований: "+configured+".",null,null));
        if(stats.OmittedDetails>0) rows.Add(CreateCheckRow(check,baseFailureStatus,"Подробности ограничены: показано "+detailLimit+", скрыто "+stats.OmittedDetails+". Количество замечаний и заполнение рассчитаны по всем элементам.",null,null));
        // An empty row list means no problems: NotApplicable when nothing was evaluated, otherwise
        // Passed.
        if(rows.Count==0) rows=stats.Total==0?NotApplicable(check,"Нет применимых элементов и обязательных значений EIR для проверки."):Passed(check,"Обязательные параметры EIR заполнены.");
        // Rows are collapsed per element before metrics and issue counts are applied, so the
        // displayed row count matches elements rather than attributes.
        rows=GroupEirParameterRows(rows);
        // The issue count is the number of failed elements when failures exist, or when evaluation
        // happened without configuration errors. Otherwise it stays null, as unknown, and
        // NormalizeIssueCounts then derives it from the rows.
        SetMetric(rows,stats.Total,stats.Passed); int? eirIssueCount=stats.FailedElementCount>0 || (stats.Total>0 && configurationErrors.Count==0) ? stats.FailedElementCount : (int?)null; foreach(var row in rows) row.IssueCount=eirIssueCount; return rows;
    }
    /// <summary>
    /// Elements that do not take part in phasing are never considered demolished.
    /// </summary>
    private static bool IsDemolished(Element element){ if(!element.HasPhases()) return false; ElementId id=element.DemolishedPhaseId; return id!=null && id!=ElementId.InvalidElementId; }

    /// <summary>
    /// Rows are grouped by UniqueId. A group is kept as is unless its first row is a Failed or
    /// Warning element row. Otherwise the group collapses into that first row, with the distinct
    /// attribute names and expected values sorted and comma-joined and the current value cleared.
    /// For example, an element with rows for attributes B and A ends up as one row whose
    /// ParameterName is "A, B".
    /// </summary>
    private static List<CheckResultRow> GroupEirParameterRows(IEnumerable<CheckResultRow> rows){
        var result=new List<CheckResultRow>();
        foreach(var group in rows.GroupBy(GetEirGroupingKey,StringComparer.OrdinalIgnoreCase)){
            var first=group.First();
            if(string.IsNullOrWhiteSpace(first.UniqueId) || !first.ElementId.HasValue || (first.Status!="Failed" && first.Status!="Warning")){ result.AddRange(group); continue; }
            var attributes=group.Select(r=>r.ParameterName).Where(p=>!string.IsNullOrWhiteSpace(p)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(p=>p).ToList();
            var expected=group.Select(r=>r.ExpectedValue).Where(p=>!string.IsNullOrWhiteSpace(p)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(p=>p).ToList();
            first.ParameterName=string.Join(", ",attributes); first.ExpectedValue=string.Join(", ",expected); first.CurrentValue=string.Empty;
            first.Message=attributes.Count==0?first.Message:"Не заполнены обязательные параметры EIR: "+string.Join(", ",attributes);
            result.Add(first);
        }
        return result;
    }
    /// <summary>
    /// A row without a UniqueId gets a fresh random key, so configuration and summary rows never
    /// merge with each other.
    /// </summary>
    private static string GetEirGroupingKey(CheckResultRow row){ return row==null || string.IsNullOrWhiteSpace(row.UniqueId) ? Guid.NewGuid().ToString() : row.UniqueId; }
    /// <summary>
    /// checkIds and allowedStatuses are both required, and dependencies with no recorded status
    /// give a ConfigurationError. Any dependency whose status is neither Passed nor Failed decides
    /// the result, with the most severe such status. Only when all are Passed or Failed is each
    /// compared, ignoring case, with allowedStatuses. Example: with allowed [Passed], a=Passed and
    /// b=Failed give a Failed row naming b, while b=Warning gives a Warning-derived row listing "b
    /// (Warning)".
    /// </summary>
    private List<CheckResultRow> RunReferencedChecks(CheckDefinition check, IDictionary<string,string> statuses){var checkIds=GetStringList(GetValue(check.rule,"checkIds")); var allowed=GetStringList(GetValue(check.rule,"allowedStatuses")); if(checkIds.Count==0||allowed.Count==0) throw new RuleConfigurationException("Для итоговой проверки нужны checkIds и allowedStatuses."); var missing=RuleValueSemantics.MissingDependencies(checkIds,statuses.Keys); if(missing.Count>0) return new List<CheckResultRow>{CreateCheckRow(check,"ConfigurationError","Зависимые проверки не выполнены или отсутствуют: "+string.Join(", ",missing))}; var incomplete=checkIds.Where(id=>statuses[id]!="Passed" && statuses[id]!="Failed").ToList(); if(incomplete.Count>0) return new List<CheckResultRow>{CreateCheckRow(check,CheckStatuses.GetMostSevere(incomplete.Select(id=>statuses[id])),"Результат зависимых проверок не подтверждён: "+string.Join(", ",incomplete.Select(id=>id+" ("+statuses[id]+")")))}; var blocking=checkIds.Where(id=>!allowed.Contains(statuses[id],StringComparer.OrdinalIgnoreCase)).ToList(); return blocking.Count==0?Passed(check,"Все зависимые проверки выполнены и приняты."):new List<CheckResultRow>{CreateCheckRow(check,"Failed","Не пройдены обязательные проверки: "+string.Join(", ",blocking))}; }
    /// <summary>
    /// Counts one test per element and requirement pair, using the failure status from the check's
    /// severity. Metrics are applied to the failure rows, or to the single NotApplicable or Passed
    /// row when nothing failed.
    /// </summary>
    private List<CheckResultRow> RunParameterRequirementCheck(CheckDefinition check,IList<ParameterRequirement> requirements,Func<Parameter,bool> predicate,string expectedValue){
        var rows=new List<CheckResultRow>(); int total=0,passed=0;
        foreach(var element in CollectElements(check)) foreach(var requirement in requirements){
            total++; var p=FindParameter(element,requirement.Name,requirement.Aliases);
            if(predicate(p)) passed++; else rows.Add(CreateElementRow(check,element,FailureStatus(check),FormatMessage(check),requirement.Name,ValueConverter.ParameterToString(p),expectedValue));
        }
        if(rows.Count==0){var passedRows=total==0?NotApplicable(check,"Нет применимых объектов для проверки."):Passed(check,"Проверка пройдена."); SetMetric(passedRows,total,passed); return passedRows;}
        SetMetric(rows,total,passed); return rows;
    }
    /// <summary>
    /// Shared driver for per-element predicates. Each collected element counts once, and each
    /// failure row shows the current value GetCurrentValue derives from parameterName. With no
    /// elements the result is NotApplicable and the metric total is 0.
    /// </summary>
    private List<CheckResultRow> RunElementCheck(CheckDefinition check,Func<Element,bool> predicate,string parameterName,string expectedValue=null){var rows=new List<CheckResultRow>(); int total=0,passed=0; foreach(var e in CollectElements(check)){ total++; if(predicate(e)) passed++; else { rows.Add(CreateElementRow(check,e,FailureStatus(check),FormatMessage(check),parameterName,GetCurrentValue(e,parameterName),expectedValue)); } } if(rows.Count==0){var passedRows=total==0?NotApplicable(check,"Нет применимых объектов для проверки."):Passed(check,"Проверка пройдена."); SetMetric(passedRows,total,passed); return passedRows;} SetMetric(rows,total,passed); return rows;}
    /// <summary>
    /// Builds the element set from the check target: a class name selects ImportInstance or
    /// RevitLinkInstance and then categories are ignored; otherwise categories are OR-combined.
    /// elementKind "Type" selects types and anything else instances, and an optional regex on the
    /// element name is applied before the phase filter. With neither class nor categories, every
    /// instance in the document is collected. The same list instance is returned for equal targets
    /// during a run, so callers must not modify it.
    /// </summary>
    private IList<Element> CollectElements(CheckDefinition check)
    {
        var target=check.target??new Dictionary<string,object>();
        string className=GetString(target,"class");
        // Categories are deduplicated and sorted so that targets differing only in order or
        // repetition share one cache key.
        var categories=ResolveCategories(GetValue(target,"categories")).Distinct().OrderBy(c=>(long)c).ToList();
        string elementKind=GetString(target,"elementKind");
        string pattern=GetString(target,"nameFilter");
        string namePattern=string.IsNullOrWhiteSpace(pattern)?null:ResolveString(pattern);
        string key=BuildCollectionKey(className,categories,elementKind,namePattern);
        if(_runCacheActive && _elementCollections.TryGetValue(key,out IList<Element> cached)) return cached;
        using (var collector=new FilteredElementCollector(_doc))
        {
            if(className=="ImportInstance") collector.OfClass(typeof(ImportInstance));
            else if(className=="RevitLinkInstance") collector.OfClass(typeof(RevitLinkInstance));
            else if(categories.Count>0)
            {
                var filters=categories.Select(c=>(ElementFilter)new ElementCategoryFilter(c)).ToList();
                collector.WherePasses(filters.Count==1?filters[0]:new LogicalOrFilter(filters));
            }
            if(elementKind=="Type") collector.WhereElementIsElementType();
            else collector.WhereElementIsNotElementType();
            IList<Element> result;
            // The name regex is case-sensitive and is applied after Revit filtering. Elements with
            // a null name are tested as an empty string.
            if(namePattern!=null){ var matcher=new Regex(namePattern); result=FilterByPhase(collector.ToElements().Where(e=>matcher.IsMatch(e.Name??string.Empty))); }
            else result=FilterByPhase(collector.ToElements());
            CacheCollection(key,result); return result;
        }
    }
    /// <summary>
    /// Wraps the categories in a temporary target so the EIR check shares the collection cache with
    /// ordinary checks. An empty list returns nothing, because an empty target would otherwise
    /// collect every instance.
    /// </summary>
    private IList<Element> CollectElements(IList<BuiltInCategory> categories){ if(categories==null||categories.Count==0) return new List<Element>(); return CollectElements(new CheckDefinition{target=new Dictionary<string,object>{["categories"]=categories.Select(c=>c.ToString()).ToArray()}}); }
    /// <summary>
    /// Evaluated lazily, so an unknown name throws only when the sequence is enumerated. Names must
    /// parse to a defined BuiltInCategory other than the -1 value.
    /// </summary>
    private IEnumerable<BuiltInCategory> ResolveCategories(object value){ foreach(string raw in ResolveCategoryNames(value)){ if(!Enum.TryParse(raw,out BuiltInCategory category) || !Enum.IsDefined(typeof(BuiltInCategory),category) || (long)category==-1L) throw new RuleConfigurationException("Неизвестная категория Revit: "+raw); yield return category; } }
    /// <summary>
    /// A "$name" entry expands to the named set in checkset.categorySets. Sets are resolved one
    /// level deep: an empty set, or one that contains another "$" reference, is a configuration
    /// error, as is a blank name.
    /// </summary>
    private IEnumerable<string> ResolveCategoryNames(object value){ foreach(string raw in GetStringList(value)){ if(string.IsNullOrWhiteSpace(raw)) throw new RuleConfigurationException("Пустое имя категории."); if(raw.StartsWith("$",StringComparison.Ordinal)){ string name=raw.Substring(1); object nested; if(_checkset?.categorySets==null || !_checkset.categorySets.TryGetValue(name,out nested)) throw new RuleConfigurationException("Набор категорий не найден: "+raw); var values=GetStringList(nested); if(values.Count==0 || values.Any(n=>n.StartsWith("$",StringComparison.Ordinal))) throw new RuleConfigurationException("Пустой или вложенный набор категорий: "+raw); foreach(var item in values) yield return item; } else yield return raw; } }
    /// <summary>
    /// Resolves a rule's parameter name through the user mappings, where a mapping to a blank
    /// target is a configuration error. An explicit mapping is searched by its target name alone,
    /// without aliases. Otherwise a filled built-in parameter for the name wins. Failing that,
    /// ParameterService searches the name and aliases with IsParameterFilled as its test. If that
    /// search returns nothing, the empty built-in parameter is returned so callers can still show
    /// it.
    /// </summary>
    private Parameter FindParameter(Element element,string name,IEnumerable<string> aliases=null)
    {
        if(string.IsNullOrWhiteSpace(name)) throw new RuleConfigurationException("Не задано имя проверяемого параметра.");
        bool mapped=_parameterMappings.TryGetValue(name,out string target);
        if(mapped && string.IsNullOrWhiteSpace(target)) throw new RuleConfigurationException("Не задан маппинг параметра «"+name+"».");
        string primary=mapped ? target.Trim() : name.Trim();
        // A mapping whose target equals the name, ignoring case, is treated as no mapping, so the
        // built-in and alias search still applies.
        bool explicitMapping=mapped && !string.Equals(primary,name,StringComparison.OrdinalIgnoreCase);
        ParameterService.ValidateIdentifier(primary);
        if(explicitMapping) return _parameters.Find(element,_doc,primary,null,true,IsParameterFilled);
        var builtInParameter=FindBuiltInParameter(element,primary); if(builtInParameter!=null && IsParameterFilled(builtInParameter)) return builtInParameter;
        return _parameters.Find(element,_doc,primary,aliases,true,IsParameterFilled) ?? builtInParameter;
    }
    /// <summary>
    /// Returns the mapped target when one is configured and non-blank, otherwise the name
    /// unchanged. Blank input is returned as is.
    /// </summary>
    private string ResolveParameterName(string displayName)
    {
        if(string.IsNullOrWhiteSpace(displayName)) return displayName;
        if(_parameterMappings.TryGetValue(displayName,out string target) && !string.IsNullOrWhiteSpace(target)) return target;
        return displayName;
    }
    /// <summary>
    /// With preferCorporateMap, only the profile mapping is consulted, after trimming the attribute
    /// name. A blank or missing entry gives null. Otherwise a user mapping that differs from the
    /// attribute name wins, and the profile mapping, looked up without trimming, is the fallback.
    /// </summary>
    private string ResolveEirParameterName(string attributeName,IDictionary<string,string> corporateMap,bool preferCorporateMap=false)
    {
        if(preferCorporateMap) return corporateMap != null && corporateMap.TryGetValue((attributeName??string.Empty).Trim(),out var name) && !string.IsNullOrWhiteSpace(name) ? name.Trim() : null;
        string displayMapping;
        if(!string.IsNullOrWhiteSpace(attributeName) && _parameterMappings.TryGetValue(attributeName,out displayMapping) && !string.IsNullOrWhiteSpace(displayMapping) && !String.Equals(displayMapping,attributeName,StringComparison.OrdinalIgnoreCase)) return displayMapping;
        return corporateMap != null && corporateMap.TryGetValue(attributeName??string.Empty,out var mapped) ? mapped : null;
    }
    /// <summary>
    /// Maps a fixed set of English, case-sensitive names to Revit built-in parameters, trying the
    /// host parameter before the room parameter for Area and Volume, and the pipe diameter before
    /// the curve diameter. Any other name returns null.
    /// </summary>
    private Parameter FindBuiltInParameter(Element element, string name){ if(string.IsNullOrWhiteSpace(name)) return null; switch(name){ case "Area": return element.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED) ?? element.get_Parameter(BuiltInParameter.ROOM_AREA); case "Volume": return element.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED) ?? element.get_Parameter(BuiltInParameter.ROOM_VOLUME); case "Number": return element.get_Parameter(BuiltInParameter.ROOM_NUMBER); case "Name": return element.get_Parameter(BuiltInParameter.ROOM_NAME); case "Mark": return element.get_Parameter(BuiltInParameter.ALL_MODEL_MARK); case "Diameter": return element.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM) ?? element.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM); case "Width": return element.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM); case "Height": return element.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM); case "Slope": return element.get_Parameter(BuiltInParameter.RBS_PIPE_SLOPE); case "System Name": return element.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM); case "System Type": return element.get_Parameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM); case "Base Constraint": return element.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT); case "Top Constraint": return element.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE); case "Top is Attached": return element.get_Parameter(BuiltInParameter.WALL_TOP_EXT_ATTACH_FLAG); default: return null; } }
    /// <summary>
    /// Elements that are not family instances count as hosted, so only family instances with no
    /// host fail.
    /// </summary>
    private bool HasHost(Element element) { var fi=element as FamilyInstance; return fi==null || fi.Host!=null; }
    /// <summary>
    /// Materials on the instance are checked first, then materials on its type element.
    /// </summary>
    private bool HasMaterialAssigned(Element element)
    {
        if(element==null) return false;
        if(HasAnyMaterial(element)) return true;
        var type=_doc.GetElement(element.GetTypeId());
        return HasAnyMaterial(type);
    }
    /// <summary>
    /// A material counts only if its id resolves to a Material element, either among the element's
    /// non-paint material ids or in the structural material parameter.
    /// </summary>
    private bool HasAnyMaterial(Element element)
    {
        if(element==null) return false;
        if(element.GetMaterialIds(false).Any(id=>id!=ElementId.InvalidElementId && _doc.GetElement(id) is Material)) return true;
        var p=element.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);
        return p!=null && p.StorageType==StorageType.ElementId && p.HasValue && _doc.GetElement(p.AsElementId()) is Material;
    }
    /// <summary>
    /// Round sections pass on a positive diameter. Rectangular sections need both a positive width
    /// and a positive height; one positive dimension alone fails.
    /// </summary>
    private bool HasDuctSizeAssigned(Element element)
    {
        var diameter=FindParameter(element,"Diameter",new[]{"Диаметр","Duct Diameter"});
        if(diameter!=null && ValueConverter.ParameterToDouble(diameter)>0) return true;
        var width=FindParameter(element,"Width",new[]{"Ширина","Duct Width"}); var height=FindParameter(element,"Height",new[]{"Высота","Duct Height"});
        return width!=null && height!=null && ValueConverter.ParameterToDouble(width)>0 && ValueConverter.ParameterToDouble(height)>0;
    }
    /// <summary>
    /// Mirrored is false for anything that is not a family instance. Other names fall back to a
    /// public property read by reflection, and an unknown name yields null.
    /// </summary>
    private object GetPropertyValue(Element e, string property){ switch(property){ case "Pinned": return e.Pinned; case "Mirrored": return e is FamilyInstance fi && fi.Mirrored; default: var p=e.GetType().GetProperty(property); return p?.GetValue(e); }}
    /// <summary>
    /// Translates the report labels used by the handlers into readable current values.
    /// FromRoom/ToRoom shows the two room names separated by "/". Any other label is treated as a
    /// parameter name and looked up with FindParameter.
    /// </summary>
    private string GetCurrentValue(Element e,string parameterName){switch(parameterName){ case "Уровень": return ElementInfoService.GetLevelName(_doc,e); case "Host": return HasHost(e).ToString(); case "TypeName": return ElementInfoService.GetTypeName(_doc,e); case "FromRoom/ToRoom": return e is FamilyInstance fi ? fi.FromRoom?.Name+"/"+fi.ToRoom?.Name : string.Empty; case "Pinned": case "Mirrored": return Convert.ToString(GetPropertyValue(e,parameterName)); default: return ValueConverter.ParameterToString(FindParameter(e,parameterName)); }}
    /// <summary>
    /// The check passes only when the count equals the expected count. Otherwise there is one row
    /// per element, or a single check row when there are no elements. The issue count is at least 1
    /// on failure: expected 0 with 3 imports gives 3 rows with IssueCount 3, and expected 2 with
    /// none gives one row with IssueCount 1.
    /// </summary>
    private List<CheckResultRow> BuildCountRows(CheckDefinition check,IList<Element> elements,int expected,string parameterName){var rows=elements.Count==expected?Passed(check):elements.Select(e=>CreateElementRow(check,e,FailureStatus(check),FormatMessage(check,elements.Count.ToString(),expected.ToString()),parameterName,elements.Count.ToString(),expected.ToString())).ToList(); if(rows.Count==0) rows.Add(CreateCheckRow(check,FailureStatus(check),FormatMessage(check,"0",expected.ToString()),"0",expected.ToString())); foreach(var row in rows){ row.CurrentValue=elements.Count.ToString(); row.ExpectedValue=expected.ToString(); row.IssueCount=elements.Count==expected?0:Math.Max(1,elements.Count); } return rows;}
    /// <summary>
    /// A count at or below the limit passes with one row. Above it, every element gets a Warning
    /// row. For example, limit 5 with 7 pinned elements gives 7 rows showing "7", "&lt;= 5" and
    /// IssueCount 7.
    /// </summary>
    private List<CheckResultRow> BuildWarningCountRows(CheckDefinition check,IList<Element> elements,int warningLimit,string parameterName){string current=elements.Count.ToString(); string expected="<= "+warningLimit; var rows=elements.Count<=warningLimit ? Passed(check,"Количество в допустимом пороге: "+current+".") : elements.Select(e=>CreateElementRow(check,e,"Warning","Количество выше настроенного порога: "+current+".",parameterName,current,expected)).ToList(); foreach(var row in rows){ row.CurrentValue=current; row.ExpectedValue=expected; row.IssueCount=elements.Count>warningLimit?elements.Count:0; } return rows; }
    private static int GetWarningLimit(CheckDefinition check){return RuleValueSemantics.RequireCount(GetValue(check.rule,"warningLimit"),"warningLimit");}
    /// <summary>
    /// Templates and sheets are never counted. View types are excluded by comparing
    /// ViewType.ToString() with the listed names, ignoring case, so schedules, browsers and reports
    /// are not counted.
    /// </summary>
    private static bool IsCountableUnplacedView(View view){ if(view==null || view.IsTemplate || view is ViewSheet) return false; string type=view.ViewType.ToString(); return !new[]{"DrawingSheet","ProjectBrowser","SystemBrowser","Schedule","ColumnSchedule","PanelSchedule","Report","CostReport","LoadsReport","PresureLossReport","Undefined"}.Any(e=>string.Equals(e,type,StringComparison.OrdinalIgnoreCase)); }
    /// <summary>
    /// Groups views the way the report lists them. Types without a dedicated group fall back to the
    /// enum name, and a null view falls back to the general "Views" group.
    /// </summary>
    private static string GetViewGroupName(View view){ if(view==null) return "Виды"; switch(view.ViewType){ case ViewType.FloorPlan: return "Планы этажей"; case ViewType.CeilingPlan: return "Планы потолков"; case ViewType.EngineeringPlan: return "Инженерные планы"; case ViewType.AreaPlan: return "Планы площадей"; case ViewType.ThreeD: return "3D виды"; case ViewType.Section: return "Разрезы"; case ViewType.Elevation: return "Фасады"; case ViewType.Detail: return "Узлы"; case ViewType.DraftingView: return "Чертёжные виды"; case ViewType.Legend: return "Легенды"; default: return view.ViewType.ToString(); }}
    /// <summary>
    /// Example: total 8 and passed 6 give FailedCount 2 and FilledPercent 75. FailedCount never
    /// drops below zero, and the percentage is null when the total is zero.
    /// </summary>
    private static void SetMetric(IEnumerable<CheckResultRow> rows,int total,int passed){foreach(var row in rows){ row.TotalCount=total; row.FilledCount=passed; row.FailedCount=Math.Max(0,total-passed); row.FilledPercent=total<=0?(double?)null:100.0*passed/total; }}
    private List<CheckResultRow> Passed(CheckDefinition check,string message="Проверка пройдена.") => new List<CheckResultRow>{CreateCheckRow(check,"Passed",message)};
    /// <summary>
    /// Check-level rows carry no element fields. _doc?.Title allows the row to be built without a
    /// document, and the timestamp uses local time.
    /// </summary>
    private CheckResultRow CreateCheckRow(CheckDefinition check,string status,string message,string currentValue=null,string expectedValue=null){return new CheckResultRow{GroupId=check.groupId,CheckId=check.id,CheckName=check.name,Severity=check.severity,Status=status,Automation=check.automation,CurrentValue=currentValue,ExpectedValue=expectedValue,Message=message,DocumentTitle=_doc?.Title,CheckedAt=DateTime.Now};}
    /// <summary>
    /// Element details come from GetReportInfo, so an element reported by several checks is read
    /// from Revit once per run.
    /// </summary>
    private CheckResultRow CreateElementRow(CheckDefinition check,Element e,string status,string message,string parameterName=null,string currentValue=null,string expectedValue=null){
        var reportInfo=GetReportInfo(e);
        return new CheckResultRow{GroupId=check.groupId,CheckId=check.id,CheckName=check.name,Severity=check.severity,Status=status,Automation=check.automation,Category=reportInfo.Category,ElementId=reportInfo.Id,UniqueId=reportInfo.UniqueId,FamilyName=reportInfo.Family,TypeName=reportInfo.Type,Level=reportInfo.Level,ParameterName=parameterName,CurrentValue=currentValue,ExpectedValue=expectedValue,Message=message,DocumentTitle=_doc.Title,CheckedAt=DateTime.Now};
    }
    /// <summary>
    /// The message template is failureMessage, or the check name when that is blank.
    /// {duplicateName} and {levelName} both take the details text. For example, "Found {count},
    /// expected {expected}" with 3 and 0 becomes "Found 3, expected 0".
    /// </summary>
    private string FormatMessage(CheckDefinition c,string count=null,string expected=null,string details=null){return(string.IsNullOrWhiteSpace(c.failureMessage)?c.name:c.failureMessage).Replace("{count}",count??string.Empty).Replace("{expected}",expected??string.Empty).Replace("{duplicateName}",details??string.Empty).Replace("{levelName}",details??string.Empty);}
    private bool IsEmpty(string value) { if(string.IsNullOrWhiteSpace(value)) return true; object v; return GetStringList(_checkset.globalParameters!=null&&_checkset.globalParameters.TryGetValue("emptyValues",out v)?v:new List<string>()).Any(e=>string.Equals(e,value,StringComparison.OrdinalIgnoreCase)); }
    /// <summary>
    /// An empty keyword list matches everything. A null text matches nothing, because the
    /// null-conditional comparison is false.
    /// </summary>
    private bool MatchesAny(string text,IList<string> keywords){return keywords==null||keywords.Count==0||keywords.Any(k=>text?.IndexOf(k,StringComparison.OrdinalIgnoreCase)>=0);}
    /// <summary>
    /// A value starting with "$" names a global parameter and is converted to text using the
    /// invariant culture. An unknown or null global is a configuration error, and any other value
    /// is returned unchanged.
    /// </summary>
    private string ResolveString(string value){ if(string.IsNullOrWhiteSpace(value)||!value.StartsWith("$",StringComparison.Ordinal)) return value; string key=value.Substring(1); object result; if(_checkset?.globalParameters==null||!_checkset.globalParameters.TryGetValue(key,out result)||result==null) throw new RuleConfigurationException("Не задан глобальный параметр: "+value); return Convert.ToString(result,System.Globalization.CultureInfo.InvariantCulture); }
    /// <summary>
    /// A "$name" item that exists among the global parameters expands into all of its values.
    /// Otherwise the item goes through ResolveString, which throws for an unknown "$" reference.
    /// </summary>
    private List<string> ResolveStringList(object value){ var result=new List<string>(); foreach(var item in GetStringList(value)){ if(item.StartsWith("$",StringComparison.Ordinal) && _checkset.globalParameters!=null && _checkset.globalParameters.TryGetValue(item.Substring(1),out object global)){ result.AddRange(GetStringList(global)); continue;} result.Add(ResolveString(item)); } return result; }
    private double ResolveDouble(object value){ string raw=value as string; return raw!=null && raw.StartsWith("$",StringComparison.Ordinal) ? ValueConverter.ToDouble(ResolveString(raw)) : ValueConverter.ToDouble(value); }
    /// <summary>
    /// Returns null when the key is missing or its value is not a string-object dictionary.
    /// </summary>
    private static Dictionary<string,object> GetDictionary(Dictionary<string,object> source,string key){object v;return source!=null&&source.TryGetValue(key,out v)?v as Dictionary<string,object>:null;}
    private static object GetValue(Dictionary<string,object> source,string key){object v;return source!=null&&source.TryGetValue(key,out v)?v:null;}
    /// <summary>
    /// A missing key yields an empty string rather than null, so type comparisons such as the ones
    /// in RunCore work on rules without a type.
    /// </summary>
    private static string GetString(Dictionary<string,object> source,string key){return Convert.ToString(GetValue(source,key));}
    /// <summary>
    /// A string is taken as one item before the IEnumerable test, which would otherwise split it
    /// into characters. Lists are converted item by item, and any other scalar, such as a number,
    /// yields an empty list.
    /// </summary>
    private static List<string> GetStringList(object value){var result=new List<string>(); if(value==null) return result; var scalar=value as string; if(scalar!=null){result.Add(scalar);return result;} var enumerable=value as IEnumerable; if(enumerable!=null) foreach(var item in enumerable) result.Add(Convert.ToString(item)); return result;}
    /// <summary>
    /// Reads the rule's "parameters" array. Each entry must be a dictionary with a valid name; its
    /// aliases are validated too, and an optional "value" gives that entry its own minimum. A
    /// missing key returns an empty list.
    /// </summary>
    private List<ParameterRequirement> GetRuleParameterRequirements(CheckDefinition check)
    {
        var result=new List<ParameterRequirement>(); var raw=GetValue(check.rule,"parameters"); if(raw==null) return result;
        var rawList=raw as IEnumerable; if(!(raw is IEnumerable) || raw is string) throw new RuleConfigurationException("parameters должен содержать список описаний параметров.");
        foreach(var item in rawList){ var row=item as Dictionary<string,object>; if(row==null) throw new RuleConfigurationException("Некорректная строка parameters."); string name=GetParameterDisplayName(row); ValidateParameterName(name); var aliases=GetAliases(row); foreach(var alias in aliases) ParameterService.ValidateIdentifier(alias); result.Add(new ParameterRequirement{Name=name,Aliases=aliases,MinValue=row.ContainsKey("value")?(double?)RequiredNumeric(row,"value"):null}); }
        return result;
    }
    /// <summary>
    /// Aliases may come from either "aliases" or "parameterAliases"; both lists are concatenated.
    /// </summary>
    private static List<string> GetAliases(Dictionary<string,object> source){return GetStringList(GetValue(source,"aliases")).Concat(GetStringList(GetValue(source,"parameterAliases"))).ToList();}
    /// <summary>
    /// The name is taken from "Наименование" first, then "name", then "parameter"; the first
    /// non-blank one wins.
    /// </summary>
    private static string GetParameterDisplayName(Dictionary<string,object> source){string name=GetString(source,"Наименование"); if(!string.IsNullOrWhiteSpace(name))return name; name=GetString(source,"name"); if(!string.IsNullOrWhiteSpace(name))return name; return GetString(source,"parameter");}
    private List<CheckResultRow> RunSystemAssigned(CheckDefinition check)
    {
        return RunMepInspection(check,false);
    }


    private List<CheckResultRow> RunMepConnectivity(CheckDefinition check)
    {
        return RunMepInspection(check,true);
    }
    /// <summary>
    /// Out-of-scope elements, those whose decision is NotApplicable, are counted separately and
    /// excluded from the metrics. Any other non-passing decision becomes a row carrying the
    /// policy's status and message. The connectivity flag selects both the policy method and the
    /// evidence that ReadMepEvidence collects.
    /// </summary>
    private List<CheckResultRow> RunMepInspection(CheckDefinition check,bool connectivity)
    {
        if(!TryMepOptions(check,out var options,out string configurationError)) return new List<CheckResultRow>{CreateCheckRow(check,"ConfigurationError",configurationError)};
        var rows=new List<CheckResultRow>(); int total=0,passed=0,outside=0;
        foreach(var element in CollectElements(check))
        {
            var evidence=ReadMepEvidence(element,connectivity,options.Domains,options.TargetClassifications.Length>0);
            var decision=connectivity? MepSystemPolicy.Connectivity(evidence,options) : MepSystemPolicy.Membership(evidence,options);
            if(decision.Status=="NotApplicable"){outside++;continue;}
            total++; if(decision.Status=="Passed") passed++; else rows.Add(CreateElementRow(check,element,decision.Status,decision.Message,connectivity? "Физические соединения" : "Система Revit",decision.CurrentValue,connectivity? "Соединены или согласованы как открытые":"Реальная система Revit"));
        }
        if(rows.Count==0) rows.Add(CreateCheckRow(check,total==0?"NotApplicable":"Passed",total==0?"Нет применимых инженерных элементов для проверки.":(connectivity?"Физические соединения проверены. Элементов: "+total+".":"Реальная система Revit подтверждена. Элементов: "+total+".")));
        // The out-of-scope count is appended to the first row, whichever it is, so the report
        // still mentions elements the check skipped.
        if(outside>0 && total>0) rows[0].Message+=" Вне области этой проверки: "+outside+" элементов.";
        SetMetric(rows,total,passed); return rows;
    }
    /// <summary>
    /// Domains are normalised before validation. Each classification must parse (ignoring case) to
    /// a defined MEPSystemClassification that MepSystemPolicy accepts. When several values are
    /// invalid, the last message assigned is the one returned. The options keep the classifications
    /// as configured strings.
    /// </summary>
    private bool TryMepOptions(CheckDefinition check,out MepRuleOptions options,out string error)
    {
        options=new MepRuleOptions{Domains=GetStringList(GetValue(check.rule,"domains")).Select(NormalizeMepDomain).ToArray(),TargetClassifications=GetStringList(GetValue(check.rule,"targetSystemClassifications")).ToArray(),AllowedClassifications=GetStringList(GetValue(check.rule,"allowedSystemClassifications")).ToArray()};
        error=null;
        if(options.Domains.Any(d=>d!="Piping" && d!="Hvac" && d!="Electrical" && d!="CableTrayConduit")) error="Неизвестное инженерное направление в domains. Допустимы Piping, Hvac, Electrical, CableTrayConduit.";
        foreach(var classification in options.TargetClassifications.Concat(options.AllowedClassifications))
            if(!Enum.TryParse(classification,true,out MEPSystemClassification parsedClassification) || !Enum.IsDefined(typeof(MEPSystemClassification),parsedClassification) || !MepSystemPolicy.IsKnownClassification(parsedClassification.ToString())) error="Неизвестная или неприменимая классификация системы Revit: "+classification+".";
        return error==null;
    }
    /// <summary>
    /// Strips a leading "Domain" and restores the canonical casing. For example, "DomainHvac"
    /// becomes "Hvac" and " piping " becomes "Piping". Unrecognised text comes back trimmed but
    /// otherwise unchanged, and TryMepOptions then rejects it.
    /// </summary>
    private static string NormalizeMepDomain(string value) { var text=(value??string.Empty).Trim(); if(text.StartsWith("Domain",StringComparison.OrdinalIgnoreCase)) text=text.Substring(6); return new[]{"Piping","Hvac","Electrical","CableTrayConduit"}.FirstOrDefault(d=>string.Equals(text,d,StringComparison.OrdinalIgnoreCase))??text; }
    private MepElementEvidence ReadMepEvidence(Element element,bool connectivity,string[] domains=null,bool classifyConnectivity=false)
    {
        // Example key: "123|True|False|Hvac,Piping". The third part is true only when both
        // connectivity and classification are requested, so membership reads share entries however
        // the classify flag is set.
        string key=RevitId.Value(element.Id,-1)+"|"+connectivity+"|"+(connectivity&&classifyConnectivity)+"|"+String.Join(",",(domains??Array.Empty<string>()).OrderBy(d=>d,StringComparer.Ordinal));
        if(_runCacheActive && _mepEvidence.TryGetValue(key,out MepElementEvidence cached)) return cached;
        MepElementEvidence evidence=ReadMepEvidenceCore(element,connectivity,domains,classifyConnectivity);
        if(_runCacheActive && _mepEvidence.Count<20000) _mepEvidence[key]=evidence;
        return evidence;
    }
    private MepElementEvidence ReadMepEvidenceCore(Element element,bool connectivity,string[] domains,bool classifyConnectivity)
    {
        var evidence=new MepElementEvidence(); Func<string,bool> acceptsDomain=domain=>domains==null || domains.Length==0 || domains.Contains(domain);
        // Cable trays, conduits and their fittings are flagged so that no system membership is
        // expected of them.
        long categoryId=RevitId.Value(element.Category?.Id,0); evidence.SystemNotApplicable=categoryId==(long)BuiltInCategory.OST_CableTray || categoryId==(long)BuiltInCategory.OST_CableTrayFitting || categoryId==(long)BuiltInCategory.OST_Conduit || categoryId==(long)BuiltInCategory.OST_ConduitFitting;
        // Connectors come from the MEPCurve itself or from a family instance's MEPModel. Elements
        // with neither produce evidence without connectors.
        try{var curve=element as MEPCurve; var model=(element as FamilyInstance)?.MEPModel; var manager=curve?.ConnectorManager ?? model?.ConnectorManager;
            // End, Curve, Physical and Logical connectors count as physical. Non-physical
            // connectors outside the electrical domain are dropped. Connectors outside the
            // requested domains are recorded without being inspected. Connection state is read
            // only in connectivity mode, for physical non-electrical connectors. For membership or
            // classification, piping and HVAC systems are captured, and the declared
            // classification falls back to the curve's system type when the connector's value is
            // unknown. A failing connector records an error and is still added.
            if(manager!=null) foreach(Connector c in manager.Connectors){ var item=new MepConnectorEvidence(); try{ item.Id=c.Id; item.Domain=NormalizeMepDomain(c.Domain.ToString()); var type=c.ConnectorType; item.Physical=type==ConnectorType.End||type==ConnectorType.Curve||type==ConnectorType.Physical||type==ConnectorType.Logical; if(!item.Physical && item.Domain!="Electrical") continue; if(!acceptsDomain(item.Domain)){evidence.Connectors.Add(item);continue;} if(connectivity&&item.Physical&&item.Domain!="Electrical")item.Connected=c.IsConnected; if(!connectivity||classifyConnectivity){ if(item.Domain=="Piping"||item.Domain=="Hvac"){var system=c.MEPSystem; if(system!=null){item.System=CaptureSystem(system); evidence.Systems.Add(item.System);} } if(item.Domain=="Piping")item.DeclaredClassification=c.PipeSystemType.ToString(); else if(item.Domain=="Hvac")item.DeclaredClassification=c.DuctSystemType.ToString(); if(!MepSystemPolicy.IsKnownClassification(item.DeclaredClassification))item.DeclaredClassification=DeclaredCurveClassification(element,item.Domain);} }catch(Exception ex){evidence.Errors.Add("Коннектор "+item.Id+": "+ex.Message);} evidence.Connectors.Add(item);}
            // For membership, the curve's own system is added as well, provided some connector is
            // in scope and the element is not a cable tray or conduit.
            if(!connectivity && curve!=null && !evidence.SystemNotApplicable && evidence.Connectors.Any(c=>acceptsDomain(c.Domain)) && curve.MEPSystem!=null) evidence.Systems.Add(CaptureSystem(curve.MEPSystem));
            // Only circuits in which this element is among the circuit's elements count as its
            // systems, and only for family instances that have an electrical connector.
            if(!connectivity && acceptsDomain("Electrical") && model!=null) if(evidence.Connectors.Any(c=>c.Domain=="Electrical")) { var circuits=model.GetElectricalSystems(); if(circuits!=null) foreach (ElectricalSystem circuit in circuits) if (IsElectricalLoad(circuit,element)) evidence.Systems.Add(CaptureSystem(circuit)); }
        }catch(Exception ex){evidence.Errors.Add(ex.Message);}
        return evidence;
    }
    /// <summary>
    /// Without the run cache this is a linear scan of the circuit's elements. With it, each
    /// circuit's load ids are turned into a set once and reused, for at most 20000 circuits.
    /// </summary>
    private bool IsElectricalLoad(ElectricalSystem circuit,Element element)
    {
        if(circuit==null) return false;
        if(!_runCacheActive) return circuit.Elements.Cast<Element>().Any(load=>load.Id==element.Id);
        long circuitId=RevitId.Value(circuit.Id,-1);
        if(!_electricalLoads.TryGetValue(circuitId,out HashSet<long> loads))
        {
            loads=new HashSet<long>(circuit.Elements.Cast<Element>().Select(load=>RevitId.Value(load.Id,-1)));
            if(_electricalLoads.Count<20000) _electricalLoads[circuitId]=loads;
        }
        return loads.Contains(RevitId.Value(element.Id,-1));
    }
    /// <summary>
    /// The domain is derived from the system's class. The classification comes from the system type
    /// when one exists, or from the normalised circuit system type for electrical circuits. Results
    /// are cached by system id during a run.
    /// </summary>
    private MepSystemEvidence CaptureSystem(MEPSystem system)
    {
        long id=RevitId.Value(system.Id,-1);
        if(_runCacheActive && _systemEvidence.TryGetValue(id,out MepSystemEvidence cached)) return cached;
        var type=_doc.GetElement(system.GetTypeId()) as MEPSystemType;
        var evidence=new MepSystemEvidence{Id=id,Name=system.Name,Domain=system is PipingSystem ? "Piping" : system is MechanicalSystem ? "Hvac" : system is ElectricalSystem ? "Electrical" : "Undefined",Classification=type!=null ? type.SystemClassification.ToString() : (system is ElectricalSystem circuit ? MepSystemPolicy.NormalizeClassification(circuit.SystemType.ToString()) : null)};
        if(_runCacheActive && _systemEvidence.Count<20000) _systemEvidence[id]=evidence;
        return evidence;
    }
    /// <summary>
    /// Only pipes and ducts have a declared classification here. It is read from the system type
    /// parameter of the curve and is null when that parameter does not point to an MEPSystemType.
    /// </summary>
    private string DeclaredCurveClassification(Element element,string domain)
    {
        if(!(element is MEPCurve) || (domain!="Piping"&&domain!="Hvac")) return null;
        var parameter=element.get_Parameter(domain=="Piping"?BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM:BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
        return parameter!=null && parameter.StorageType==StorageType.ElementId && _doc.GetElement(parameter.AsElementId()) is MEPSystemType type ? type.SystemClassification.ToString() : null;
    }
    private string GetSystemName(Element element){return string.Join("; ",ReadMepEvidence(element,false).Systems.GroupBy(s=>s.Id).Select(g=>g.First().Name));}
    /// <summary>
    /// Checks pipe slopes in gravity systems. The target classification defaults to Sanitary, and
    /// the domain is always Piping. Example: a slope of 0.02 gives 2 %, which passes with bounds
    /// 1…3. A slope of 0 fails even when the minimum is 0.
    /// </summary>
    private List<CheckResultRow> RunPipeSlopeAssigned(CheckDefinition check)
    {
        if(!TryMepOptions(check,out var options,out string configurationError)) return new List<CheckResultRow>{CreateCheckRow(check,"ConfigurationError",configurationError)};
        if(options.TargetClassifications.Length==0) options.TargetClassifications=new[]{"Sanitary"};
        options.Domains=new[]{"Piping"};
        // The minimum defaults to 0 and the maximum to double.MaxValue. Either bound failing to
        // parse, or a maximum below the minimum, gives one ConfigurationError row.
        if(!TrySlopeBound(check,"minSlopePercent",0.0,out double minimum) || !TrySlopeBound(check,"maxSlopePercent",double.MaxValue,out double maximum) || maximum<minimum) return new List<CheckResultRow>{CreateCheckRow(check,"ConfigurationError","Диапазон уклона должен задаваться конечными неотрицательными процентами: minSlopePercent ≤ maxSlopePercent.")};
        int total=0,passed=0;
        var rows=new List<CheckResultRow>();
        // Elements that are not Pipe instances are skipped without being counted.
        foreach(var element in CollectElements(check)){ if(!(element is Pipe pipe)) continue; var evidence=ReadMepEvidence(element,false,options.Domains,false);
            // Errors while reading evidence count toward the total and are reported as
            // ExecutionError rows.
            if(evidence.Errors.Count>0){total++;rows.Add(CreateElementRow(check,element,"ExecutionError",String.Join("; ",evidence.Errors),"Уклон"));continue;}
            var applicability=MepSystemPolicy.Applicability(evidence,options); if(applicability?.Status=="NotApplicable")continue;
            // A non-null applicability decision other than NotApplicable is reported with the
            // policy's own status and message.
            total++; if(applicability!=null){rows.Add(CreateElementRow(check,element,applicability.Status,applicability.Message,"Уклон"));continue;}
            // A pipe whose horizontal component is under 1e-6 of its length is treated as vertical
            // and removed from the total. For example, the direction (0.000001, 0, 10) gives a
            // ratio of 1e-7 and is skipped.
            var locationCurve=element.Location as LocationCurve; if(locationCurve!=null){XYZ direction=locationCurve.Curve.GetEndPoint(1)-locationCurve.Curve.GetEndPoint(0);if(direction.GetLength()>0 && Math.Sqrt(direction.X*direction.X+direction.Y*direction.Y)/direction.GetLength()<1e-6){total--;continue;}}
            var slope=pipe.get_Parameter(BuiltInParameter.RBS_PIPE_SLOPE);
            if(slope==null || !slope.HasValue || slope.StorageType!=StorageType.Double){rows.Add(CreateElementRow(check,element,"Failed","Системный параметр уклона не задан.","Уклон"));continue;}
            double percent=Math.Abs(slope.AsDouble())*100;
            if(!double.IsNaN(percent) && !double.IsInfinity(percent) && percent>0 && percent>=minimum && percent<=maximum){passed++;continue;}
            // When no maximum is configured, the expected text shows "> 0 %" plus the minimum
            // instead of a range.
            rows.Add(CreateElementRow(check,element,"Failed","Уклон вне заданного диапазона. Направление стока этой проверкой не определяется.","Уклон",percent.ToString("0.###",System.Globalization.CultureInfo.CurrentCulture)+" %",maximum==double.MaxValue?"> 0 %, минимум "+minimum+" %":minimum+"…"+maximum+" %"));
        }
        if(rows.Count==0)rows.Add(CreateCheckRow(check,total==0?"NotApplicable":"Passed",total==0?"Нет применимых невертикальных труб самотёчной системы.":"Уклон проверен. Направление стока требует отдельной проверки."));
        SetMetric(rows,total,passed); return rows;
    }
    /// <summary>
    /// A missing bound takes the fallback. A present bound must parse with the invariant culture
    /// and be finite and non-negative; otherwise the method returns false.
    /// </summary>
    private static bool TrySlopeBound(CheckDefinition check,string name,double fallback,out double value)
    {
        object raw=GetValue(check.rule,name);
        if(raw==null){value=fallback;return true;}
        return double.TryParse(Convert.ToString(raw,System.Globalization.CultureInfo.InvariantCulture),System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out value) && !double.IsNaN(value) && !double.IsInfinity(value) && value>=0;
    }
    /// <summary>
    /// Returns the live list, which the next run clears at its start.
    /// </summary>
    internal IReadOnlyList<RuleRunTiming> LastRunTimings { get { return _lastRunTimings; } }
    /// <summary>
    /// EndRunCache runs first to drop any state left from an earlier run. The empty-value list is
    /// captured once, so IsParameterFilled does not read the global parameters on every call. The
    /// active flag is set last.
    /// </summary>
    private void BeginRunCache(Document doc,Checkset checkset){ EndRunCache(); _lastRunTimings.Clear(); object value=null; checkset?.globalParameters?.TryGetValue("emptyValues",out value); _runEmptyValues=GetStringList(value); _parameters.BeginRun(doc); _runCacheActive=true; }
    private void EndRunCache(){ _runCacheActive=false; _elementCollections.Clear(); _cachedElementReferences=0; _phaseMatches.Clear(); _reportInfo.Clear(); _electricalLoads.Clear(); _systemEvidence.Clear(); _mepEvidence.Clear(); _runWarnings=null; _runEmptyValues=null; _parameters.EndRun(); }
    /// <summary>
    /// The timing covers validation and evaluation of the check. It records the row count and the
    /// check's most severe status.
    /// </summary>
    private List<CheckResultRow> RunTimedCheck(CheckDefinition check,IDictionary<string,string> statuses){ var sw=Stopwatch.StartNew(); var rows=RunCheck(check,statuses); sw.Stop(); _lastRunTimings.Add(new RuleRunTiming{CheckId=check.id,RuleType=GetString(check.rule,"type"),Milliseconds=sw.Elapsed.TotalMilliseconds,ResultRows=rows.Count,Status=CheckStatuses.GetMostSevere(rows.Select(r=>r.Status))}); return rows; }
    /// <summary>
    /// The class and pattern parts are length-prefixed so that a "|" inside them cannot make two
    /// targets collide. For example, class ImportInstance, instances only and pattern "^A" give
    /// "14:ImportInstance|I||2:^A".
    /// </summary>
    private static string BuildCollectionKey(string className,IEnumerable<BuiltInCategory> categories,string elementKind,string namePattern){string classKey=className??string.Empty; string cat=String.Join(",",categories.Distinct().Select(c=>(long)c).OrderBy(c=>c));string nameKey=namePattern??string.Empty; return classKey.Length+":"+classKey+"|"+(elementKind=="Type"?"T":"I")+"|"+cat+"|"+nameKey.Length+":"+nameKey;}
    /// <summary>
    /// Caching stops once 128 collections or 250000 element references are held. Later collections
    /// are still returned, only not stored.
    /// </summary>
    private void CacheCollection(string key,IList<Element> elements){ if(!_runCacheActive || _cachedElementReferences+elements.Count>250000 || _elementCollections.Count>=128) return; _elementCollections[key]=elements; _cachedElementReferences+=elements.Count; }
    /// <summary>
    /// During a run the document's warnings are read once and shared by every warningCount check.
    /// </summary>
    private IList<FailureMessage> GetRunWarnings()=>_runCacheActive ? _runWarnings ?? (_runWarnings=_doc.GetWarnings()) : _doc.GetWarnings();
    /// <summary>
    /// Family, type and level names are read once per element id during a run, for at most 20000
    /// elements.
    /// </summary>
    private ElementReportInfo GetReportInfo(Element element){long id=RevitId.Value(element.Id,-1); if(_runCacheActive && _reportInfo.TryGetValue(id,out ElementReportInfo cached)) return cached; ElementReportInfo info=new ElementReportInfo{Id=id,UniqueId=element.UniqueId,Category=element.Category?.Name,Family=ElementInfoService.GetFamilyName(_doc,element),Type=ElementInfoService.GetTypeName(_doc,element),Level=ElementInfoService.GetLevelName(_doc,element)}; if(_runCacheActive && _reportInfo.Count<20000) _reportInfo[id]=info; return info; }
    private List<CheckResultRow> NotApplicable(CheckDefinition check,string message = "Нет применимых объектов для проверки.") => new List<CheckResultRow>{CreateCheckRow(check,"NotApplicable",message)};
    private sealed class ElementReportInfo { public long Id; public string UniqueId,Category,Family,Type,Level; }
    /// <summary>
    /// Severity "warning", in any case, makes failures appear as Warning; any other severity gives
    /// Failed.
    /// </summary>
    private static string FailureStatus(CheckDefinition check){return string.Equals(check.severity,"warning",StringComparison.OrdinalIgnoreCase)?"Warning":"Failed";}
    /// <summary>
    /// Gives every row of a check the same IssueCount: the largest explicit value if any row has
    /// one. Otherwise it counts distinct elements among Failed and Warning rows plus check-level
    /// problem rows. For example, element 5 twice, element 7 once and one check-level Failed row
    /// give 3. The count is 0 when every row is a confirmed pass, and null otherwise.
    /// </summary>
    private static void NormalizeIssueCounts(IList<CheckResultRow> rows)
    {
        if(rows==null || rows.Count==0) return;
        int? max=rows.Where(r=>r.IssueCount.HasValue).Select(r=>r.IssueCount).DefaultIfEmpty().Max();
        if(!max.HasValue)
        {
            var problems=rows.Where(r=>r.Status=="Failed" || r.Status=="Warning").ToList();
            if(problems.Count>0)
                max=problems.Where(r=>r.ElementId.HasValue || !String.IsNullOrEmpty(r.UniqueId)).Select(r=>!String.IsNullOrEmpty(r.UniqueId)?r.UniqueId:"id:"+r.ElementId).Distinct(StringComparer.Ordinal).Count()
                    + problems.Count(r=>!r.ElementId.HasValue && String.IsNullOrEmpty(r.UniqueId));
            else if(rows.All(r=>CheckStatuses.IsConfirmedPass(r.Status))) max=0;
        }
        foreach(var row in rows) row.IssueCount=max;
    }
    /// <summary>
    /// During a run the empty-value list captured at the start is used. Outside a run the list is
    /// read from the checkset's global parameters on each call.
    /// </summary>
    private bool IsParameterFilled(Parameter parameter)
    {
        if(_runCacheActive) return ValueConverter.IsFilled(parameter,_doc,_runEmptyValues);
        object value=null; _checkset?.globalParameters?.TryGetValue("emptyValues",out value);
        return ValueConverter.IsFilled(parameter,_doc,GetStringList(value));
    }
    /// <summary>
    /// A "$" string is resolved from the global parameters first. RuleValueSemantics then requires
    /// a finite number, and a non-negative one when requested.
    /// </summary>
    private double RequiredNumeric(Dictionary<string,object> source,string key,bool nonNegative=false){ object value=GetValue(source,key); string raw=value as string; if(raw!=null && raw.StartsWith("$",StringComparison.Ordinal)) value=ResolveString(raw); return RuleValueSemantics.RequireFiniteDouble(value,key,nonNegative); }
    /// <summary>
    /// A mapped name is validated by its mapping target, since that is the name FindParameter will
    /// search.
    /// </summary>
    private void ValidateParameterName(string name){if(string.IsNullOrWhiteSpace(name))throw new RuleConfigurationException("Не задано имя проверяемого параметра.");if(_parameterMappings.TryGetValue(name,out string mapped))name=mapped;ParameterService.ValidateIdentifier(name);}
    /// <summary>
    /// Performs cheap structural checks per rule type before any elements are collected, so
    /// configuration mistakes surface as ConfigurationError rows. It covers categories, class and
    /// element kind, regexes, required parameter names and numbers, value lists, and supported
    /// properties.
    /// </summary>
    private void ValidateCheckConfiguration(CheckDefinition check)
    {
        if(check.rule==null || String.IsNullOrWhiteSpace(GetString(check.rule,"type"))) throw new RuleConfigurationException("Не задан тип правила проверки.");
        string type=GetString(check.rule,"type");
        if(check.target!=null)
        {
            // A categories key that resolves to nothing is rejected. ResolveCategories itself
            // throws for unknown names and missing sets.
            if(check.target.ContainsKey("categories") && !ResolveCategories(GetValue(check.target,"categories")).Any()) throw new RuleConfigurationException("Список категорий проверки пуст.");
            var className=GetString(check.target,"class"); if(!String.IsNullOrEmpty(className) && className!="ImportInstance" && className!="RevitLinkInstance") throw new RuleConfigurationException("Неизвестный класс выборки: "+className);
            var kind=GetString(check.target,"elementKind"); if(!String.IsNullOrEmpty(kind) && kind!="Type" && kind!="Instance") throw new RuleConfigurationException("Неизвестный вид элементов: "+kind);
            if(check.target.ContainsKey("nameFilter")) ValidateRegex(ResolveString(GetString(check.target,"nameFilter")));
        }
        // Every type whose name starts with "parameter" must name a valid parameter, and all its
        // aliases must be valid identifiers.
        if(type.StartsWith("parameter",StringComparison.Ordinal)){ ValidateParameterName(GetParameterDisplayName(check.rule)); foreach(string alias in GetAliases(check.rule)) ParameterService.ValidateIdentifier(alias); }
        if(type=="parameterGreaterThan") RequiredNumeric(check.rule,"value");
        if(type=="parameterInList" || type=="parameterNotInList") { var values=ResolveStringList(GetValue(check.rule,"values")); if(values.Count==0 || values.Any(String.IsNullOrWhiteSpace)) throw new RuleConfigurationException("Список значений параметра пуст или содержит пустое значение."); }
        // The list-based types need a non-empty "parameters" list. Only allParametersNotEmpty may
        // instead fall back to the single parameter named on the rule.
        if(type=="anyParameterNotEmpty" || type=="anyParameterGreaterThan" || type=="allParametersGreaterThan" || type=="allParametersNotEmpty") { var requirements=GetRuleParameterRequirements(check); if(requirements.Count==0 && type=="allParametersNotEmpty" && !String.IsNullOrWhiteSpace(GetParameterDisplayName(check.rule))) ValidateParameterName(GetParameterDisplayName(check.rule)); else if(requirements.Count==0) throw new RuleConfigurationException("Список проверяемых параметров пуст."); if(check.rule.ContainsKey("value")) RequiredNumeric(check.rule,"value"); }
        if(type=="pinnedElementCount" || type=="unplacedViewCount") GetWarningLimit(check);
        if(type=="boundingBoxDistanceFromProjectOrigin") RequiredNumeric(check.rule,"valueMeters",true);
        if(type=="inPlaceFamilyCount" && check.rule.ContainsKey("includeCategories") && !ResolveCategories(GetValue(check.rule,"includeCategories")).Any()) throw new RuleConfigurationException("Список категорий моделей в контексте пуст.");
        // Only Pinned and Mirrored are supported, and the expected value must be a bool or text
        // that parses as one.
        if(type=="propertyEquals") { var property=GetString(check.rule,"property"); if(property!="Pinned" && property!="Mirrored") throw new RuleConfigurationException("Не поддерживается проверяемое свойство: "+property); bool b; if(!(GetValue(check.rule,"value") is bool) && !bool.TryParse(GetString(check.rule,"value"),out b)) throw new RuleConfigurationException("Для свойства "+property+" требуется true или false."); }
        if(type=="levelNameDoesNotMatch") ValidateRegex(ResolveString(GetString(check.rule,"value")));
        if(type=="genericModelNameMatches") ValidateRegex(ResolveString(GetString(check.rule,"forbiddenTypeNameRegex")));
        if(type=="genericModelAllowedByName") ValidateRegex(ResolveString(String.IsNullOrWhiteSpace(GetString(check.rule,"allowedTypeNameRegex"))?"$allowedGenericModelTypeNameRegex":GetString(check.rule,"allowedTypeNameRegex")));
    }
    /// <summary>
    /// A blank pattern is a configuration error. A pattern that fails to compile is reported with
    /// the regex engine's message.
    /// </summary>
    private static void ValidateRegex(string pattern) { if(String.IsNullOrWhiteSpace(pattern)) throw new RuleConfigurationException("Не задано регулярное выражение."); try{new Regex(pattern);}catch(ArgumentException ex){throw new RuleConfigurationException("Некорректное регулярное выражение: "+ex.Message);} }
    private class EirRequirementCandidate { public string AttributeName { get; set; } public string ParameterName { get; set; } public List<string> CandidateNames { get; set; } = new List<string>(); }
    /// <summary>
    /// MinValue null means the rule-level "value" threshold applies to this parameter.
    /// </summary>
    private class ParameterRequirement { public string Name { get; set; } public double? MinValue { get; set; } public List<string> Aliases { get; set; } = new List<string>(); }
}}
