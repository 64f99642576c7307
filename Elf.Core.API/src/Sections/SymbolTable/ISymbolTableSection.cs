/*
 * Symbol table section listing source files, functions and variables, with sets of variable names
 * and lookups of a single variable by name or by address.
 */
using System.Collections.Generic;
using Elf.Core.API.Sections.SymbolTable.Data.Functions;
using Elf.Core.API.Sections.SymbolTable.Data.Variables;

namespace Elf.Core.API.Sections.SymbolTable
{
    public interface ISymbolTableSection : IElfSection
    {
        IEnumerable<string> Files { get; }

        IEnumerable<IFunction> Functions { get; }

        IEnumerable<IVariable> Variables { get; }

        IEnumerable<IVariable> NonPublicVariables { get; }

        IEnumerable<string> VariablesNames { get; }

        IEnumerable<string> PublicVariablesNames { get; }

        IVariable GetVariable(string variableName);

        IVariable GetVariable(uint address);

        /// <summary>
        /// Answers only whether a function of that name exists, without returning it.
        /// </summary>
        bool ContainsFunction(string functionName);
    }
}
