/*
 * Gives a company's id, name and owner id in brief form.
 */
using System;

namespace welreTix.netcore.Data;

public class CompanyShortInfoDto
{
    public Guid CompanyId { get; set; }
    public string Name { get; set; }
    public Guid OwnerId { get; set; } 
}
