/*
 * Extension helpers that let a mapping skip a DTO type: when the excluded-types array contains
 * TDto, the default value is returned instead of calling the factory, and a null array excludes
 * nothing.
 */
using TelraDex.Dto;
using System;
using System.Linq;

namespace TelraDex.Service {
    public static class ServiceMapperHelpers {

        public static TDto HasType<TDto>(this Type[] excludedTypes, Func<TDto> toDto) where TDto: IEntityDto {
            if (excludedTypes != null) {
                if (excludedTypes.Any(o=> o ==typeof(TDto))) {
                    return default(TDto);
                }
            }
            return toDto();
        }

        public static TDto HasType<TDto>(this Type[] excludedTypes, Func<Type[], TDto> toDto) where TDto : IEntityDto {
            if (excludedTypes != null) {
                if (excludedTypes.Any(o => o == typeof(TDto))) {
                    return default(TDto);
                }
            }
            // The exclusions are passed on to the factory so nested mappings honour them too.
            return toDto(excludedTypes);
        }
    }
}
