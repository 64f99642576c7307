namespace Elf.Core.Imp.Service
{
    #region Start of using section
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using ELFSharp.ELF;
    using ELFSharp.ELF.Sections;

    using API.Service;

    using Data;
    using API.Info;
    using API.Sections;
    using API.Sections.Attributes;

    using Info;
    #endregion End of using section.

    /// <summary>
    /// Provides <see cref="IElfService"/> prototype.
    /// </summary>
    internal class ElfService : IElfService
    {
        #region Private fields

        /// <summary>
        /// A null m_Elf marks this instance as disposed. ThrowIfDisposed relies on this.
        /// </summary>
        private IELF m_Elf;

        /// <summary>
        /// Keyed by the name in each section type's ElfSectionAttribute. Each entry holds the
        /// implementing type and its section instance, created on first request.
        /// </summary>
        private readonly Dictionary<string, SectionDataTuple> m_Sections;

        private IElfDataInfo m_ElfDataInfo;
        #endregion End of private fields.

        #region The Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ElfService"/> class.
        /// </summary>
        /// <param name="elfFilePath"></param>
        internal ElfService(string elfFilePath)
        {
            this.m_Sections = new Dictionary<string, SectionDataTuple>();

            // Only concrete classes in this assembly that implement IElfSection and carry
            // ElfSectionAttribute are registered. ToDictionary throws if two of them declare the
            // same name.
            var sectionTypes = Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsClass && !type.IsAbstract && typeof(IElfSection).IsAssignableFrom(type) && type.GetCustomAttribute<ElfSectionAttribute>(false) != null).ToList();

            // Build sections dictionary
            this.m_Sections = sectionTypes.ToDictionary(type => type.GetCustomAttribute<ElfSectionAttribute>(false).Name, type => new SectionDataTuple(type));

            // Create and Initialize ELF instance.
            this.m_Elf = ELFReader.Load(elfFilePath);
        }

        #endregion End of The Constructor.

        #region Public methods

        /// <summary>
        /// Gets a <typeparamref name="TElfSection"/> from ELF file by given section name.
        /// </summary>
        /// <returns><typeparamref name="TElfSection"/> instance.</returns>
        public TElfSection GetElfSection<TElfSection>()
            where TElfSection : class, IElfSection
        {
            // The lock ensures each section instance is created and stored only once when callers
            // race.
            lock (this)
            {
                // Throw if instance is disposed.
                this.ThrowIfDisposed();

                // This throws if TElfSection is a class rather than an interface.
                var sectionName = this.FindSectionName<TElfSection>();

                if (!string.IsNullOrEmpty(sectionName) && this.m_Sections.ContainsKey(sectionName))
                {
                    var tuple = this.m_Sections[sectionName];

                    // One instance per section name is reused on later calls.
                    if (tuple.Instance != null)
                    {
                        return (TElfSection) tuple.Instance;
                    }

                    // An image without the section gives null, as for an unregistered type
                    // (the image detector reads a missing symbol table as NotDefined).
                    if (!this.m_Elf.TryGetSection(sectionName, out var section))
                    {
                        return null;
                    }

                    // The implementing type needs a constructor taking (section, sectionName),
                    // either public or non-public.
                    var concrete = (TElfSection)Activator.CreateInstance(tuple.ImplementingType, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { section, sectionName }, null);

                    tuple.Instance = concrete;

                    return concrete;
                }

                // Returns null when no registered section type implements the requested interface.
                return null;
            }
        }

        public IElfDataInfo GetElfDataInfo()
        {
            // The result is cached after the first call, and Dispose clears it. The null check
            // runs outside the lock.
            return this.m_ElfDataInfo ?? (this.m_ElfDataInfo = this.AssignElfDataInfo());
        }

        #endregion End of Public methods.

        #region Private methods

        /// <summary>
        /// Read info from ELF sections.
        /// Will be called only once.
        /// </summary>
        /// <returns>Created <see cref="IElfDataInfo"/> instance.</returns>
        private IElfDataInfo AssignElfDataInfo()
        {
            lock (this)
            {
                // Throw if instance is disposed.
                this.ThrowIfDisposed();

                // Either entry is null when no section matches its filter.
                var elfDataInfo = new ElfDataInfo
                                  {
                                      VirtualDataAddressInfo = this.GetAddressDataInfo(FilterSectionByVirtual),
                                      DataAddressInfo = this.GetAddressDataInfo(FilterSectionByNonVirtual)
                                  };

                return elfDataInfo;
            }
        }

        /// <summary>
        /// Returns the start and the exclusive end of the span covered by the matching sections.
        /// For example, sections at 0x1000 (size 0x100) and 0x2000 (size 0x40) give (0x1000,
        /// 0x2040). The end comes from the section with the highest load address.
        /// </summary>
        private Tuple<uint, uint> GetAddressDataInfo(Func<ISection, bool> filterFunc)
        {
            var addressDataLst = new List<(uint, uint)>();
            // Both filters accept only Section<uint>, so the cast holds for every section they
            // pass.
            var elfSections = this.m_Elf.Sections.Where(filterFunc).Cast<Section<uint>>().ToList();

            // If no sections found, it must be a mistake, because this info is essential.
            if (!elfSections.Any())
            {
                return null;
            }

            // Create tuple list: virtual address and size for each section.
            elfSections.ForEach(elfSection => addressDataLst.Add((elfSection.LoadAddress,elfSection.Size)));

            // Order tuple list by virtual address.
            addressDataLst = addressDataLst.OrderBy(pair => pair.Item1).ToList();

            // The first element is the minimum.
            var start = addressDataLst.First().Item1;

            // The last element is virtual address + size.
            var (virtualAddress, size) = addressDataLst.Last();
            // This addition is unchecked uint arithmetic and wraps past 0xFFFFFFFF.
            var end = virtualAddress + size;

            return Tuple.Create(start, end);
        }

        /// <summary>
        /// Finds section name by given interface type.
        /// </summary>
        /// <typeparam name="TElfSection">Type of interface for section we want to find.</typeparam>
        /// <returns>Found section name; otherwise <code>null</code>.</returns>
        private string FindSectionName<TElfSection>()
            where TElfSection : IElfSection
        {
            var type = typeof(TElfSection);

            if (!type.IsInterface)
            {
                throw new Exception("Type is not interface.");
            }

            // If several section types implement the interface, the first one in dictionary
            // enumeration order wins.
            foreach (var pair in this.m_Sections)
            {
                if (pair.Value.InterfacesTypes.Contains(type))
                {
                    return pair.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Filters the specified section by its flags.
        /// </summary>
        /// <param name="elfSection">The ELF section.</param>
        /// <returns>True if the section matches flags; otherwise false.</returns>
        private static bool FilterSectionByFlags(ISection elfSection)
        {
            var section = elfSection as Section<uint>;

            // Flags must be exactly Write|Allocatable, so sections with any extra flag are
            // excluded. Zero-size sections are also excluded, so they do not affect the span.
            return section != null && section.Flags == (SectionFlags.Writable | SectionFlags.Allocatable) && section.Size != 0;
        }

        /// <summary>
        /// Filters the specified section by its flags and name.
        /// </summary>
        /// <param name="elfSection">The ELF section.</param>
        /// <returns>True if the section matches flags and name; otherwise false.</returns>
        private static bool FilterSectionByNonVirtual(ISection elfSection)
        {
            return !IsVirtualSection(elfSection) && FilterSectionByFlags(elfSection);
        }

        /// <summary>
        /// Filters the specified section by its flags and name.
        /// </summary>
        /// <param name="elfSection">The ELF section.</param>
        /// <returns>True if the section matches flags and name; otherwise false.</returns>
        private static bool FilterSectionByVirtual(ISection elfSection)
        {
            return FilterSectionByFlags(elfSection) && IsVirtualSection(elfSection);
        }

        private static bool IsVirtualSection(ISection elfSection)
        {
            // This is a case-sensitive prefix match on the section name.
            return elfSection.Name.StartsWith(".virtual");
        }

        /// <summary>
        /// Checks if instance is disposed and throws <see cref="ObjectDisposedException"/> if yes.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If instance is disposed.</exception>
        private void ThrowIfDisposed()
        {
            if (this.m_Elf == null)
            {
                throw new ObjectDisposedException("Instance is disposed");
            }
        }

        #endregion End of Private methods.

        #region IDisposable methods

        /// <inheritdoc />
        public void Dispose()
        {
            lock (this)
            {
                // Throw if instance is disposed.
                this.ThrowIfDisposed();

                // The using block disposes the ELF reader. Nulling the field then makes any later
                // call, including a second Dispose, throw ObjectDisposedException.
                using (this.m_Elf)
                {
                }

                this.m_Elf = null;

                this.m_ElfDataInfo = null;
            }
        }

        #endregion End of IDisposable methods.
    }
}
