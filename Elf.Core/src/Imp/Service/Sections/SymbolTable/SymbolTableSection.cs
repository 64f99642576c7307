/*
 * Wraps the ".symtab" section and turns its entries, read as 32-bit SymbolEntry values, into file
 * names, functions and two variable sets. Each set is built as a list on first access of its
 * property, under a lock, and then reused. The name properties instead project from those lists on
 * every read. Public variables are sized global objects, and non-public ones are global entries of
 * unspecified type. Name lookup tries public first, then non-public, while address lookup uses the
 * public set only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elf.Core.API.Sections;
using Elf.Core.API.Sections.Attributes;
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.Sections.SymbolTable.Data.Functions;
using Elf.Core.API.Sections.SymbolTable.Data.Variables;
using Elf.Core.Imp.Service.Sections.Base;
using Elf.Core.Imp.Service.Sections.SymbolTable.Data.Functions;
using Elf.Core.Imp.Service.Sections.SymbolTable.Data.Variables;
using ELFSharp.ELF.Sections;

namespace Elf.Core.Imp.Service.Sections.SymbolTable
{
    [ElfSection(".symtab")]
    internal class SymbolTableSection : BaseGenericSection<ISymbolTable>, ISymbolTableSection
    {
        /// <summary>
        /// Static, so all SymbolTableSection instances share one lock guarding the first build of
        /// each cached list.
        /// </summary>
        private static readonly object SyncObj;
        private IEnumerable<string> m_Files;
        private IEnumerable<IFunction> m_Functions;
        private IEnumerable<IVariable> m_GlobalVariables;
        private IEnumerable<IVariable> m_NonPublicGlobalVariables;

        static SymbolTableSection()
        {
            SyncObj = new object();
        }

        public SymbolTableSection(ISymbolTable section, string sectionName) : base(section, sectionName)
        {
        }

        #region Properties

        public IEnumerable<string> Files
        {
            get
            {
                lock (SyncObj)
                {
                    return m_Files ??= GetAllFiles();
                }
            }
        }

        public IEnumerable<IFunction> Functions
        {
            get
            {
                lock (SyncObj)
                {
                    return m_Functions ??= GetFunctions();
                }
            }
        }

        public IEnumerable<IVariable> Variables
        {
            get
            {
                lock (SyncObj)
                {
                    // Because ??= runs inside the lock, concurrent first readers build the list
                    // once, and later reads return that same list.
                    return m_GlobalVariables ??= GetAllVariables(FilterPublicGlobalEntry);
                }
            }
        }

        public IEnumerable<IVariable> NonPublicVariables
        {
            get
            {
                lock (SyncObj)
                {
                    return m_NonPublicGlobalVariables ??= GetAllVariables(FilterNonPublicGlobalEntry);
                }
            }
        }

        /// <summary>
        /// Not cached: each read makes a new lazy projection over the public list followed by the
        /// non-public list.
        /// </summary>
        public IEnumerable<string> VariablesNames => GetAllVariablesNames();

        public IEnumerable<string> PublicVariablesNames => GetPublicVariablesNames();

        #endregion

        #region Methods

        /// <summary>
        /// Returns null when neither set holds the name. A public match wins over a non-public one
        /// with the same name.
        /// </summary>
        public IVariable GetVariable(string variableName)
        {
            if (TryGetVariable(Variables, variableName, out var retVariable))
            {
                return retVariable;
            }

            TryGetVariable(NonPublicVariables, variableName, out retVariable);
            return retVariable;
        }

        /// <summary>
        /// Searches only the public variables for an exactly equal address, returning the first or
        /// null. An address inside a variable but past its start does not match.
        /// </summary>
        public IVariable GetVariable(uint address)
        {
            TryGetVariable(Variables, address, out var retVariable);
            return retVariable;
        }

        public bool ContainsFunction(string functionName)
        {
            // Substring match ignoring case, so "init" finds "SystemInit". An empty functionName
            // matches as soon as any function exists, since IndexOf of an empty string returns 0.
            return Functions.Any(func => func.Name.IndexOf(functionName, StringComparison.InvariantCultureIgnoreCase) > -1);
        }

        private bool TryGetVariable(IEnumerable<IVariable> variables, string variableName, out IVariable retVariable)
        {
            // Both names are lowered with the invariant culture, making the test case-insensitive,
            // and the first match in list order is returned.
            retVariable = variables.FirstOrDefault(variable =>
                variable.Name.ToLower(CultureInfo.InvariantCulture) == variableName.ToLower(CultureInfo.InvariantCulture));

            return retVariable != null;
        }

        private bool TryGetVariable(IEnumerable<IVariable> variables, uint variableAddress, out IVariable retVariable)
        {
            retVariable = variables.FirstOrDefault(variable => variable.Address == variableAddress);
            return retVariable != null;
        }

        /// <summary>
        /// Names of file-type entries in table order, with duplicates kept.
        /// </summary>
        private IEnumerable<string> GetAllFiles()
        {
            return Section.Entries.Cast<SymbolEntry<uint>>()
                .Where(FilterFileEntry)
                .Select(entry => entry.Name)
                .ToList();
        }

        /// <summary>
        /// Keeps named, sized function symbols without "$". Distinct then uses DwarfFunction
        /// equality, so entries with the same start and end collapse to the first one.
        /// </summary>
        private IEnumerable<IFunction> GetFunctions()
        {
            return Section.Entries.Cast<SymbolEntry<uint>>()
                .Where(FilterFunctionEntry)
                .Select(entry => new DwarfFunction(entry))
                .Distinct()
                .Cast<IFunction>()
                .ToList();
        }

        private IEnumerable<IVariable> GetAllVariables(Func<SymbolEntry<uint>, bool> func)
        {
            return Section.Entries.Cast<SymbolEntry<uint>>()
                .Where(func)
                .Select(entry => new DwarfVariable(entry))
                .Cast<IVariable>()
                .ToList();
        }

        /// <summary>
        /// Needs global binding and a nonzero size, so zero-size globals are left out.
        /// </summary>
        private bool FilterGlobalEntry(SymbolEntry<uint> entry)
        {
            return entry.Size > 0 && entry.Binding == SymbolBinding.Global;
        }

        private bool FilterPublicGlobalEntry(SymbolEntry<uint> entry)
        {
            return entry.Type == SymbolType.Object && FilterGlobalEntry(entry);
        }

        /// <summary>
        /// Unlike the public filter, size is not checked here, so zero-size global entries of
        /// unspecified type are included.
        /// </summary>
        private bool FilterNonPublicGlobalEntry(SymbolEntry<uint> entry)
        {
            return entry.Type == SymbolType.NotSpecified && entry.Binding == SymbolBinding.Global;
        }

        private bool FilterFunctionEntry(SymbolEntry<uint> entry)
        {
            return entry.Type == SymbolType.Function &&
                   entry.Size > 0 &&
                   !string.IsNullOrEmpty(entry.Name) &&
                   !entry.Name.Contains("$");
        }

        private bool FilterFileEntry(SymbolEntry<uint> entry)
        {
            return entry.Type == SymbolType.File;
        }

        private IEnumerable<string> GetAllVariablesNames()
        {
            return Variables.Concat(NonPublicVariables).Select(variable => variable.Name);
        }

        private IEnumerable<string> GetPublicVariablesNames()
        {
            return Variables.Select(variable => variable.Name);
        }

        #endregion
    }
}
