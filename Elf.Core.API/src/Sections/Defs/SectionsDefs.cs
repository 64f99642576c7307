/*
 * Keeps the fixed names used for the stack, strings, symbol table and interrupt sections in one
 * place.
 */
namespace Elf.Core.API.Sections.Defs
{
    internal static class SectionsDefs
    {
        internal const string StackSectionName = ".stack";

        internal const string StringsSectionName = "TRACE_STR_SECTION";

        internal const string SymbolTableSectionName = ".symtab";

        internal const string InterruptSectionName = ".vectors";
    }
}
