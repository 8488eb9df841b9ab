/*
 * Contract for getting DSA version details and the URI they come from.
 */
using System;
using BelleZo.WcfModels;
namespace BelleZo.Interfaces
{
    public interface IConfiguration
    {
        DsaVersionDetails GetVersion();
        Uri GetVersionUri();
    }
}
