/*
 * Contract that parses registry changes from a file's text, checks whether they are present in an
 * IRegistry, and applies them.
 */
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Rules.Models;
using System.Collections.Generic;

namespace BelleZo.Interfaces
{
    public interface IRegistryUpdates
    {
        List<RegistryChange> GetChanges(string drgFileContents);

        bool AreChangesApplied(List<RegistryChange> changes, IRegistry registry);

        void ApplyChanges(List<RegistryChange> registryChanges);
    }
}
