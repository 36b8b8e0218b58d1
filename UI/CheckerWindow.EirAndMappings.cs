/*
 * Supplies check definitions for the checker window, rebuilds the two EIR checks from the current
 * settings, and keeps the parameter profile in step with the parameter mappings. ApplyEirSettings
 * loads the base and custom matrices and mappings through _eirService. It folds EIR
 * attribute-to-parameter pairs into _parameterMappings, replaces the EIR checks in _checkset, and
 * then reconciles the profile. The profile is loaded from, and saved to, a file derived from
 * _checksetPath, so _checksetPath must be set for either to touch disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Microsoft.Win32;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Flags pipes whose "Diameter" parameter, or its alias, is not greater than 0. The check
        /// is required and reports at Error severity.
        /// </summary>
        private CheckDefinition BuildVkDiameterCheck()
        {
            return new CheckDefinition
            {
                id = "VK-WAT-001",
                groupId = "G04_WATER_SUPPLY",
                name = "Диаметры труб заданы",
                description = "Проверяет, что у труб задан диаметр.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_PipeCurves" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "parameterGreaterThan",
                    ["name"] = "Diameter",
                    ["aliases"] = new[] { "Диаметр" },
                    ["value"] = 0
                },
                failureMessage = "У трубы не задан диаметр."
            };
        }

        /// <summary>
        /// Reuses the parameterless overload and changes only the id, so the same rule can be
        /// registered under several ids.
        /// </summary>
        private CheckDefinition BuildPinnedElementsCheck(string id)
        {
            var check = BuildPinnedElementsCheck();
            check.id = id;
            return check;
        }

        /// <summary>
        /// Rebuilds the two EIR checks from the current settings. With throwOnError, a failure to
        /// load the base matrix or mapping reaches the caller; otherwise it is swallowed.
        /// </summary>
        private void ApplyEirSettings(bool throwOnError)
        {
            RemoveEirChecks();
            // The flag is cleared before the null-checkset return, so it never stays true from an
            // earlier call.
            _customEirDuplicatesBase = false;
            if (_checkset == null)
            {
                return;
            }

            CorporateEirMatrix matrix = null;
            CorporateEirMatrix customMatrix = null;
            IList<CorporateEirMappingRow> mapping = null;
            IList<CorporateEirMappingRow> customMapping = null;

            // Unless throwOnError is set, a failure while loading the base matrix or mapping is
            // swallowed; matrix and mapping stay null (or partly set) and the EIR check is still
            // added below with whatever matrix was obtained.
            try
            {
                matrix = _eirService.LoadMatrix(_eirSettings.MatrixPath);
                mapping = _eirService.LoadMapping(_eirSettings.MappingPath);
                // Falls back to "АР" when the matrix failed to load or has no section code.
                var sectionCode = matrix?.sectionCode ?? "АР";
                foreach (var pair in _eirService.BuildAttributeParameterMap(mapping, sectionCode))
                {
                    // Keys already present in the profile rows are skipped, so entries from the
                    // profile take precedence over EIR defaults.
                    if (_parameterProfile?.Rows?.Any(row => string.Equals(row.Key, pair.Key, StringComparison.OrdinalIgnoreCase)) == true)
                    {
                        continue;
                    }

                    // A mapping is overwritten only when it is absent or maps a key to itself. For
                    // example, "Area"→"Area" is replaced by the EIR value, but "Area"→"ADSK_Area"
                    // is kept.
                    if (!_parameterMappings.ContainsKey(pair.Key) || string.Equals(_parameterMappings[pair.Key], pair.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        _parameterMappings[pair.Key] = pair.Value;
                    }
                }
            }
            catch when (!throwOnError)
            {
            }

            // Unlike the base load, this catch has no filter, so custom-file failures are
            // swallowed even with throwOnError. The duplicate comparison runs only when both base
            // parts loaded.
            try
            {
                customMatrix = _eirService.LoadMatrix(_eirSettings.CustomRequirementsPath);
                customMapping = _eirService.LoadMapping(_eirSettings.CustomMappingPath);
                if (matrix != null && mapping != null)
                {
                    _customEirDuplicatesBase = EirSetsAreEquivalent(matrix, mapping, customMatrix, customMapping);
                }
            }
            catch
            {
            }

            // Both EIR checks are appended every call, even when loading failed and the matrices
            // are null; RemoveEirChecks at the top keeps repeated calls from stacking duplicates.
            _checkset.checks.Add(_eirService.BuildEirCheckDefinition(_eirSettings, matrix));
            var customCheck = _eirService.BuildCustomCheckDefinition(_eirSettings, customMatrix);
            // Stores the custom mapping path on the rule itself, so the check carries its mapping
            // location with it.
            customCheck.rule["mappingPath"] = _eirSettings.CustomMappingPath;
            _checkset.checks.Add(customCheck);

            if (_parameterProfile != null)
            {
                // Runs after the mappings may have changed, so the profile reflects the merged EIR
                // pairs.
                ReconcileParameterProfile();
            }
        }

        private void RemoveEirChecks()
        {
            if (_checkset?.checks == null)
            {
                return;
            }

            // Matches ids case-insensitively and removes every copy, not just the first.
            _checkset.checks.RemoveAll(c =>
                string.Equals(c.id, "AR-EIR-001", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(c.id, "AR-EIR-002", StringComparison.OrdinalIgnoreCase));
        }

        private void LoadParameterMappings()
        {
            var path = GetParameterMappingPath();
            // Without a checkset path, nothing is read from disk and the profile is built from the
            // in-memory mappings alone.
            _parameterProfile = string.IsNullOrWhiteSpace(path)
                ? _parameterProfileService.Reconcile(null, _parameterMappings)
                : _parameterProfileService.Load(path, _parameterMappings);
            ApplyParameterProfile();
        }

        private void SaveParameterMappings()
        {
            var path = GetParameterMappingPath();
            // An unsaved checkset means there is nowhere to write, so the save is skipped
            // silently.
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            // Reconciling first makes the saved file include mappings added since the profile was
            // loaded.
            ReconcileParameterProfile();
            _parameterProfileService.Save(path, _parameterProfile);
        }

        private string GetParameterMappingPath()
        {
            if (!string.IsNullOrWhiteSpace(_checksetPath))
            {
                // For a checkset at "set.json", the profile file is "set.json.parameter-map.json"
                // in the same folder.
                return _checksetPath + ".parameter-map.json";
            }

            return null;
        }

        private CheckDefinition FindCheck(string id)
        {
            // Returns null when the checkset, its list or a matching id is missing. With duplicate
            // ids, the first match wins.
            return _checkset?.checks?.FirstOrDefault(c =>
                string.Equals(c.id, id, StringComparison.OrdinalIgnoreCase));
        }
    }
}
