/*
 * Describes a project template built from an XML string: the constructor scans it for elements
 * named ModelView and takes their Name and Description attributes, keeping the raw text in
 * Template. GetAvalableTemplates pairs three resource templates with matching images.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Neurotec.ClusterConfigurator.Properties;

namespace Neurotec.ClusterConfigurator.Model
{
    public class TemplateProject
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Image Image { get; set; }
        public String Template { get; set; }

        /// <summary>
        /// Every ModelView element is read, so with several the last one's attributes win; a
        /// missing attribute leaves the property null, and malformed XML throws XmlException, with
        /// the reader still closed by the finally block.
        /// </summary>
        public TemplateProject(string template)
        {
            Template = template;

            XmlReader reader = null;
            try
            {
                reader = XmlReader.Create(new StringReader(template));

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "ModelView")
                    {
                        if (reader.MoveToAttribute("Name"))
                        {
                            Name = reader.Value;
                        }

                        if (reader.MoveToAttribute("Description"))
                        {
                            Description = reader.Value;
                        }
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Each call parses all three templates again and returns new objects.
        /// </summary>
        public static TemplateProject[] GetAvalableTemplates()
        {
            return new TemplateProject[]
                       {
                           new TemplateProject(Resources.t1)
                               {
                                   Image = Resources.img_t1
                               },
                               new TemplateProject(Resources.t2)
                               {
                                   Image = Resources.img_t2
                               },
                               new TemplateProject(Resources.t3)
                               {
                                   Image = Resources.img_t3
                               }
                       };
        }
    }
}
