/*
 * Groups clips under a name, defaulting to "Clip Group", with an invert flag that starts false;
 * getClips returns the live list, so clips are added or removed through it.
 */
using System;
using System.Collections.Generic;

namespace ArenaCommon.api
{
    public class ClipGroup
    {
        private String name = "Clip Group";
        private List<Clip> clips = new List<Clip>();
        private Boolean invert = false;

        public String getName()
        {
            return name;
        }

        public List<Clip> getClips()
        {
            return clips;
        }

        public Boolean getInvert()
        {
            return invert;
        }

        public void setName(String name)
        {
            this.name = name;
        }

        public void setInvert(Boolean invert)
        {
            this.invert = invert;
        }
    }
}
